/*
 * Builds and drives the Windows Forms trees of a SharePoint administration form: a tree of site
 * collections and their nested webs for one chosen virtual server, and trees of a web's
 * QuickLaunch and top navigation nodes. Each tree node's Tag holds an identifier and a URL joined
 * by "~~", and the Get...FromNodeTag helpers split it so a later click can reopen the matching
 * SharePoint object. Context-menu handlers resolve the selected node and store the result in
 * MainForm fields such as currentWeb, currentQuickLaunchNode or currentTopNavigationNode. They
 * then switch tabs or call MainForm methods that act on those fields. Navigation lookups search
 * recursively and pass their result through the shared returnNode field, which the two public
 * lookups reset first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePoint_Tool_Kit
{
    public class TreeUtilities
    {
        /// <summary>
        /// Owning form whose controls and current-selection fields every method here reads or
        /// writes.
        /// </summary>
        MainForm mainForm;
        /// <summary>
        /// Number of site and web nodes given a context menu during the latest
        /// PopulateTreeWithSiteNodes call; it is incremented in AddContextMenu and shown in
        /// countValue at the end.
        /// </summary>
        int count;
        TreeView sitesTree;
        /// <summary>
        /// Result slot shared across the recursive calls of FindMatchingSPNavigationNode; it must
        /// be null before a search starts, or a stale match would be returned.
        /// </summary>
        SPNavigationNode returnNode;

        public TreeUtilities(MainForm refMainForm)
        {
            mainForm = refMainForm;
        }

        /// <summary>
        /// Rebuilds the sites tree in two passes: first one node per site collection of the
        /// matching virtual server, then each node's nested webs under it, so the second pass
        /// relies on the Tags written by the first.
        /// </summary>
        public void PopulateTreeWithSiteNodes(ref TreeView refSitesTree)
        {
            // Refresh repaints the label at once, so "Loading..." is visible while the UI thread
            // is busy with the SharePoint calls below.
            mainForm.countValue.Text = "Loading...";
            mainForm.countValue.Refresh();

            count = 0;

            sitesTree = refSitesTree;
            sitesTree.Nodes.Clear();

            SPGlobalAdmin spGlobalAdmin = new SPGlobalAdmin();

            SPVirtualServerCollection vServers = spGlobalAdmin.VirtualServers;
            SPSiteCollection spSites = null;

            // Add Sites to Tree Node Collection
            foreach (SPVirtualServer server in vServers)
            {
                // A server matches when the virtual-server list's text contains its
                // "Description-Url-...-Port-..." string; the loop stops at the first match and
                // copies that server's URL into the server-name box.
                if (mainForm.virtualServerList.Text.Contains(server.Description + "-Url-" + server.Url + "-Port-" + server.Port))
                {
                    spSites = server.Sites;
                    mainForm.sharePointServerNameTextBox.Text = server.Url.ToString();
                    break;
                }
            }

            // With no matching server spSites stays null, the tree stays empty, the second pass
            // finds no nodes and the count shows 0.
            if (spSites != null)
            {
                // Step One
                foreach (SPSite site in spSites)
                {
                    SPWeb web = site.OpenWeb();
                    TreeNode node = new TreeNode(web.Title);
                    // The Tag is the site collection's ID and URL joined by "~~"; Step Two parses
                    // the ID back out, and menu handlers use the URL part.
                    node.Tag = site.ID.ToString() + "~~" + site.Url;
                    sitesTree.Nodes.Add(node);

                    // Called after the node has its Tag, because AddContextMenu opens the web from
                    // the Tag's URL.
                    AddContextMenu(node);
                }
            }

            // Step Two
            foreach (TreeNode webNode in sitesTree.Nodes)
            {
                // Reopens the site collection by the GUID stored in the Tag; OpenWeb with no
                // arguments gives its root web, whose subwebs become children of this node.
                Guid siteGuid = new Guid(GetGuidFromNodeTag(webNode.Tag.ToString()));

                SPSite site = new SPSite(siteGuid);
                SPWeb currentWeb = site.OpenWeb();

                AddChildWebs(currentWeb, webNode);
            }

            // By now count equals all site collection nodes plus every nested web node that
            // received a menu.
            mainForm.countValue.Text = count.ToString();
        }

        /// <summary>
        /// Depth-first walk: each subweb gets a node and a menu before its own subwebs are added,
        /// so the tree mirrors the web hierarchy at any depth.
        /// </summary>
        private void AddChildWebs(SPWeb parentWeb, TreeNode parentNode)
        {
            foreach (SPWeb currentWeb in parentWeb.Webs)
            {
                TreeNode childNode = CreateNode(currentWeb, parentNode);
                AddContextMenu(childNode);

                if (currentWeb.Webs.Count > 0)
                {
                    AddChildWebs(currentWeb, childNode);
                }
            }
        }

        private TreeNode CreateNode(SPWeb web, TreeNode parentNode)
        {
            TreeNode node = new TreeNode(web.Title);

            // Same "ID~~URL" layout as the site collection nodes, here with the web's ID and URL,
            // so GetSPWebFromTreeNode works for both kinds.
            node.Tag = web.ID.ToString() + "~~" + web.Url;

            parentNode.Nodes.Add(node);

            return node;
        }

        /// <summary>
        /// Gives a site or web node its context menu and counts it; root webs get the two top-level
        /// site items and all others get "Add Sub Site", followed by the items common to both.
        /// </summary>
        private void AddContextMenu(TreeNode node)
        {
            count++;

            ContextMenuStrip contextMenu = new ContextMenuStrip();

            bool isTopLevelSiteNode = false;

            // GetSPWebFromTreeNode opens the web from the Tag's URL and also assigns
            // mainForm.currentWeb, so building each menu replaces the form's current web. A null
            // ParentWeb marks the root web of a site collection.
            if (GetSPWebFromTreeNode(node).ParentWeb == null)
            {
                isTopLevelSiteNode = true;
            }

            // A node titled "Sites" also counts as top level, whatever its parent web.
            if (node.Text == "Sites")
            {
                isTopLevelSiteNode = true;
            }

            if (isTopLevelSiteNode)
            {
                ToolStripItem createTopLevelSiteItem = new ToolStripMenuItem("Add Top Level Site");
                createTopLevelSiteItem.Click += new EventHandler(createTopLevelSiteItem_Click);
                contextMenu.Items.Add(createTopLevelSiteItem);

                ToolStripItem createTopLevelSiteViaWebServicesItem = new ToolStripMenuItem("Add Top Level Site Via Web Services");
                createTopLevelSiteViaWebServicesItem.Click += new EventHandler(createTopLevelSiteViaWebServicesItem_Click);
                contextMenu.Items.Add(createTopLevelSiteViaWebServicesItem);
            }
            else
            {
                ToolStripItem createSubSiteItem = new ToolStripMenuItem("Add Sub Site");
                createSubSiteItem.Click += new EventHandler(createSubSiteItem_Click);
                contextMenu.Items.Add(createSubSiteItem);
            }

            // The remaining items are added to every site and web menu.
            ToolStripItem siteMetaDataItem = new ToolStripMenuItem("Query Meta Data");
            siteMetaDataItem.Click += new EventHandler(siteMetaDataItem_Click);
            contextMenu.Items.Add(siteMetaDataItem);

            ToolStripItem queryEditQuickLaunchItems = new ToolStripMenuItem("Query / Edit QuickLaunch Menu Items");
            queryEditQuickLaunchItems.Click += new EventHandler(queryEditQuickLaunchItems_Click);
            contextMenu.Items.Add(queryEditQuickLaunchItems);

            ToolStripItem queryEditTopNavigationItems = new ToolStripMenuItem("Query / Edit Top Navigation Menu Items");
            queryEditTopNavigationItems.Click += new EventHandler(queryEditTopNavigationItems_Click);
            contextMenu.Items.Add(queryEditTopNavigationItems);

            ToolStripItem deleteSiteItem = new ToolStripMenuItem("Delete Site");
            deleteSiteItem.Click += new EventHandler(deleteSiteItem_Click);
            contextMenu.Items.Add(deleteSiteItem);

            ToolStripItem listInSiteDirectoryItem = new ToolStripMenuItem("List In Site Directory");
            listInSiteDirectoryItem.Click += new EventHandler(listInSiteDirectoryItem_Click);
            contextMenu.Items.Add(listInSiteDirectoryItem);

            ToolStripItem editUserPermissionsItem = new ToolStripMenuItem("Edit User Permissions");
            editUserPermissionsItem.Click += new EventHandler(editUserPermissionsItem_Click);
            contextMenu.Items.Add(editUserPermissionsItem);

            ToolStripItem createListsItem = new ToolStripMenuItem("Create / Query Lists");
            createListsItem.Click += new EventHandler(createListsItem_Click);
            contextMenu.Items.Add(createListsItem);

            node.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// Each site menu handler acts on the tree's selected node, not on the node whose menu was
        /// opened, and sets currentWeb before calling into the form, because the form's methods
        /// work on that field.
        /// </summary>
        private void listInSiteDirectoryItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            mainForm.ListInSiteDirectory();
        }

        private void editUserPermissionsItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            mainForm.tabControl1.SelectTab("usersTabPage");
            mainForm.tabControl1.Refresh();

            // Clearing the user fields and group list first keeps values from a previously chosen
            // site from showing beside this site's groups.
            mainForm.userNameTextBox.Text = "";
            mainForm.usersListBox.Items.Clear();
            mainForm.displayNameTextBox.Text = "";
            mainForm.notesTextBox.Text = "";
            mainForm.emailAddressTextBox.Text = "";
            mainForm.domainTextBox.Text = "";

            mainForm.groupComboBox.Items.Clear();
            mainForm.groupComboBox.Text = "";

            mainForm.PopulateUserGroupsForCurrentSite();
        }

        private void createListsItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            mainForm.tabControl1.SelectTab("listsTabPage");
            mainForm.tabControl1.Refresh();

            mainForm.newListNameTextBox.Text = "";
            mainForm.newListDescriptionTextBox.Text = "";
            mainForm.listTemplatesComboBox.Items.Clear();
            // Clears the new-list fields and template list, then enables the button that loads
            // templates for the newly chosen web.
            mainForm.ReturnAvailableListTemplatesButton.Enabled = true;
        }

        /// <summary>
        /// Shows a web's QuickLaunch as a single root node for the collection's parent, with each
        /// QuickLaunch entry and its descendants below it. Each non-root node has an "Id~~Url" Tag
        /// and its own menu.
        /// </summary>
        public void PopulateQuickLaunchTree(SPWeb currentWeb)
        {
            try
            {
                // Top Level
                mainForm.quickLaunchNodesTreeView.Nodes.Clear();

                SPNavigationNodeCollection quickLaunchNodes = currentWeb.Navigation.QuickLaunch;

                // Parent is the navigation node that owns the QuickLaunch collection; it becomes
                // the root tree node and gets no context menu.
                SPNavigationNode spTopLevelQuickLaunchNode = quickLaunchNodes.Parent;

                TreeNode quickLaunchTreeNode = new TreeNode(spTopLevelQuickLaunchNode.Title);
                quickLaunchTreeNode.Tag = spTopLevelQuickLaunchNode.Id.ToString() + "~~" + spTopLevelQuickLaunchNode.Url;
                mainForm.quickLaunchNodesTreeView.Nodes.Add(quickLaunchTreeNode);

                // Children
                foreach (SPNavigationNode quickLaunchNode in quickLaunchNodes)
                {
                    TreeNode childQuickLaunchNode = new TreeNode(quickLaunchNode.Title);
                    childQuickLaunchNode.Tag = quickLaunchNode.Id.ToString() + "~~" + quickLaunchNode.Url;
                    quickLaunchTreeNode.Nodes.Add(childQuickLaunchNode);

                    AddQuickLaunchNodeContextMenu(childQuickLaunchNode);

                    // Recursion adds every deeper level under this entry.
                    AddChildQuickLaunchNodes(quickLaunchNode, childQuickLaunchNode);
                }
            }
            catch (Exception e)
            {
                // A load error leaves the tree partly built; its message shows in the status line.
                mainForm.statusLabel.Text = "Failure: " + e.Message;
            }
            finally
            {
                // Runs after success or failure, so the add button is disabled until the user
                // picks "Add Quick Launch Item" on a node, which sets the parent node first.
                mainForm.addNewQuickLaunchMenuItemButton.Enabled = false;
            }
        }

        /// <summary>
        /// Same layout as PopulateQuickLaunchTree, built from the top navigation bar and its own
        /// tree view and add button.
        /// </summary>
        public void PopulateTopNavigationTree(SPWeb currentWeb)
        {
            try
            {
                // Top Level
                mainForm.topNavigationNodesTreeView.Nodes.Clear();

                SPNavigationNodeCollection topNavigationNodes = currentWeb.Navigation.TopNavigationBar;

                SPNavigationNode spTopLevelTopNavigationNode = topNavigationNodes.Parent;

                TreeNode topNavigationTreeNode = new TreeNode(spTopLevelTopNavigationNode.Title);
                topNavigationTreeNode.Tag = spTopLevelTopNavigationNode.Id.ToString() + "~~" + spTopLevelTopNavigationNode.Url;
                mainForm.topNavigationNodesTreeView.Nodes.Add(topNavigationTreeNode);

                // Children
                foreach (SPNavigationNode topNavigationNode in topNavigationNodes)
                {
                    TreeNode childTopNavigationNode = new TreeNode(topNavigationNode.Title);
                    childTopNavigationNode.Tag = topNavigationNode.Id.ToString() + "~~" + topNavigationNode.Url;
                    topNavigationTreeNode.Nodes.Add(childTopNavigationNode);

                    AddTopNavigationNodeContextMenu(childTopNavigationNode);

                    AddChildTopNavigationNodes(topNavigationNode, childTopNavigationNode);
                }
            }
            catch (Exception e)
            {
                mainForm.statusLabel.Text = "Failure: " + e.Message;
            }
            finally
            {
                mainForm.addNewTopNavigationMenuItemButton.Enabled = false;
            }
        }

        /// <summary>
        /// Adds all descendants of a QuickLaunch node depth-first, giving each its Tag and menu; a
        /// node without children adds nothing.
        /// </summary>
        private void AddChildQuickLaunchNodes(SPNavigationNode quickLaunchNode, TreeNode parentNode)
        {
            if (quickLaunchNode.Children.Count > 0)
            {
                foreach (SPNavigationNode currentQuickLaunchNode in quickLaunchNode.Children)
                {
                    TreeNode node = new TreeNode(currentQuickLaunchNode.Title);

                    node.Tag = currentQuickLaunchNode.Id.ToString() + "~~" + currentQuickLaunchNode.Url;

                    parentNode.Nodes.Add(node);

                    AddQuickLaunchNodeContextMenu(node);

                    AddChildQuickLaunchNodes(currentQuickLaunchNode, node);
                }
            }
        }

        /// <summary>
        /// Every non-root QuickLaunch tree node gets the same two items, delete and add.
        /// </summary>
        private void AddQuickLaunchNodeContextMenu(TreeNode node)
        {
            ContextMenuStrip contextMenu = new ContextMenuStrip();

            ToolStripItem deleteQuickLaunchNodeItem = new ToolStripMenuItem("Delete Quick Launch Item");
            deleteQuickLaunchNodeItem.Click +=new EventHandler(deleteQuickLaunchNodeItem_Click);
            contextMenu.Items.Add(deleteQuickLaunchNodeItem);

            ToolStripItem addQuickLaunchNodeItem = new ToolStripMenuItem("Add Quick Launch Item");
            addQuickLaunchNodeItem.Click += new EventHandler(addQuickLaunchNodeItem_Click);
            contextMenu.Items.Add(addQuickLaunchNodeItem);

            node.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// Top navigation counterpart of AddChildQuickLaunchNodes.
        /// </summary>
        private void AddChildTopNavigationNodes(SPNavigationNode topNavigationNode, TreeNode parentNode)
        {
            if (topNavigationNode.Children.Count > 0)
            {
                foreach (SPNavigationNode currentTopNavigationNode in topNavigationNode.Children)
                {
                    TreeNode node = new TreeNode(currentTopNavigationNode.Title);

                    node.Tag = currentTopNavigationNode.Id.ToString() + "~~" + currentTopNavigationNode.Url;

                    parentNode.Nodes.Add(node);

                    AddTopNavigationNodeContextMenu(node);

                    AddChildTopNavigationNodes(currentTopNavigationNode, node);
                }
            }
        }

        private void AddTopNavigationNodeContextMenu(TreeNode node)
        {
            ContextMenuStrip contextMenu = new ContextMenuStrip();

            ToolStripItem deleteTopNavigationNodeItem = new ToolStripMenuItem("Delete Top Navigation Item");
            deleteTopNavigationNodeItem.Click += new EventHandler(deleteTopNavigationNodeItem_Click);
            contextMenu.Items.Add(deleteTopNavigationNodeItem);

            ToolStripItem addTopNavigationNodeItem = new ToolStripMenuItem("Add Top Navigation Item");
            addTopNavigationNodeItem.Click += new EventHandler(addTopNavigationNodeItem_Click);
            contextMenu.Items.Add(addTopNavigationNodeItem);

            node.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// Resolves the selected tree node back to its live navigation node within
        /// mainForm.currentWeb. It stores that node on the form before asking, because
        /// DeleteQuickLaunchItemFromQuickLaunch acts on currentQuickLaunchNode.
        /// </summary>
        private void deleteQuickLaunchNodeItem_Click(object sender, EventArgs e)
        {
            // Get Currently Selected Tree Node
            TreeNode node = GetSelectedQuickLaunchTreeNode();

            // Get Matching Quick Launch Node
            SPNavigationNode quickLaunchNode = GetSPQuickLaunchNavigationNodeFromTreeNode(mainForm.currentWeb, node);
            mainForm.currentQuickLaunchNode = quickLaunchNode;

            DialogResult result = MessageBox.Show("Are you sure you want to delete the " + quickLaunchNode.Title + " QuickLaunch Menu Item?", "QuickLaunch Menu Item Deletion Confirmation", MessageBoxButtons.OKCancel);

            if (result == DialogResult.OK)
            {
                // Cancel leaves currentQuickLaunchNode set but deletes nothing.
                mainForm.DeleteQuickLaunchItemFromQuickLaunch();
            }
        }

        /// <summary>
        /// Only records the selected node as the parent and enables the add button; the item is
        /// created when that button is used.
        /// </summary>
        private void addQuickLaunchNodeItem_Click(object sender, EventArgs e)
        {
            // Get Currently Selected Tree Node
            TreeNode node = GetSelectedQuickLaunchTreeNode();

            // Get Matching Quick Launch Node
            SPNavigationNode quickLaunchNode = GetSPQuickLaunchNavigationNodeFromTreeNode(mainForm.currentWeb, node);
            mainForm.currentQuickLaunchNode = quickLaunchNode;

            mainForm.addNewQuickLaunchMenuItemButton.Enabled = true;
        }

        /// <summary>
        /// Top navigation counterpart of deleteQuickLaunchNodeItem_Click, acting through
        /// currentTopNavigationNode.
        /// </summary>
        private void deleteTopNavigationNodeItem_Click(object sender, EventArgs e)
        {
            // Get Currently Selected Tree Node
            TreeNode node = GetSelectedTopNavigationTreeNode();

            // Get Matching Top Navigation Node
            SPNavigationNode topNavigationNode = GetSPTopNavigationNodeFromTreeNode(mainForm.currentWeb, node);
            mainForm.currentTopNavigationNode = topNavigationNode;

            DialogResult result = MessageBox.Show("Are you sure you want to delete the " + topNavigationNode.Title + " TopNavigation Menu Item?", "Top Navigation Menu Item Deletion Confirmation", MessageBoxButtons.OKCancel);

            if (result == DialogResult.OK)
            {
                mainForm.DeleteTopNavigationItemFromTopNavigation();
            }
        }

        /// <summary>
        /// Top navigation counterpart of addQuickLaunchNodeItem_Click.
        /// </summary>
        private void addTopNavigationNodeItem_Click(object sender, EventArgs e)
        {
            // Get Currently Selected Tree Node
            TreeNode node = GetSelectedTopNavigationTreeNode();

            // Get Matching Top Navigation Node
            SPNavigationNode topNavigationNode = GetSPTopNavigationNodeFromTreeNode(mainForm.currentWeb, node);
            mainForm.currentTopNavigationNode = topNavigationNode;

            mainForm.addNewTopNavigationMenuItemButton.Enabled = true;
        }

        private void siteMetaDataItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            mainForm.PopulateSiteMetaData();
        }

        private void createSubSiteItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            // The chosen web's URL becomes the parent URL of the new subsite.
            mainForm.subSiteParentSiteURLTextBox.Text = mainForm.currentWeb.Url;

            mainForm.tabControl1.SelectTab("subSitesTabPage");
            mainForm.tabControl1.Refresh();
        }

        /// <summary>
        /// This handler and the web-services one below both select the same tab.
        /// </summary>
        private void createTopLevelSiteItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            mainForm.tabControl1.SelectTab("topLevelSitesTabPage");
            mainForm.tabControl1.Refresh();
        }

        private void createTopLevelSiteViaWebServicesItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            mainForm.tabControl1.SelectTab("topLevelSitesTabPage");
            mainForm.tabControl1.Refresh();
        }

        /// <summary>
        /// The outer catch reports failures that occur before PopulateQuickLaunchTree runs, such as
        /// opening the web; that method catches its own errors.
        /// </summary>
        private void queryEditQuickLaunchItems_Click(object sender, EventArgs e)
        {
            try
            {
                mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

                mainForm.tabControl1.SelectTab("quickLaunchTabPage");
                mainForm.tabControl1.Refresh();

                PopulateQuickLaunchTree(mainForm.currentWeb);
            }
            catch (Exception ex)
            {
                mainForm.statusLabel.Text = "Failure: " + ex.Message;
            }
        }

        private void queryEditTopNavigationItems_Click(object sender, EventArgs e)
        {
            try
            {
                mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

                mainForm.tabControl1.SelectTab("topNavigationTabPage");
                mainForm.tabControl1.Refresh();

                PopulateTopNavigationTree(mainForm.currentWeb);
            }
            catch (Exception ex)
            {
                mainForm.statusLabel.Text = "Failure: " + ex.Message;
            }
        }

        /// <summary>
        /// The confirmation names the web's title; DeleteSite runs only on OK and acts on
        /// currentWeb.
        /// </summary>
        private void deleteSiteItem_Click(object sender, EventArgs e)
        {
            mainForm.currentWeb = GetSPWebFromTreeNode(GetSelectedTreeNode());

            DialogResult result = MessageBox.Show("Are you sure you want to delete the " + mainForm.currentWeb.Title + " site?", "Site Deletion Confirmation", MessageBoxButtons.OKCancel);

            if (result == DialogResult.OK)
            {
                mainForm.DeleteSite();
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, and callers that read the Tag would then throw.
        /// </summary>
        public TreeNode GetSelectedTreeNode()
        {
            return mainForm.sitesTree.SelectedNode;
        }

        public TreeNode GetSelectedQuickLaunchTreeNode()
        {
            return mainForm.quickLaunchNodesTreeView.SelectedNode;
        }

        public TreeNode GetSelectedTopNavigationTreeNode()
        {
            return mainForm.topNavigationNodesTreeView.SelectedNode;
        }

        /// <summary>
        /// Opens a web from the URL part of a sites-tree Tag. OpenWeb without arguments returns the
        /// web at the URL given to SPSite, so subweb URLs give the subweb. The result is also
        /// stored in mainForm.currentWeb.
        /// </summary>
        public SPWeb GetSPWebFromTreeNode(TreeNode node)
        {
            SPSite site = new SPSite(GetURLFromNodeTag(node.Tag.ToString()));
            SPWeb web = site.OpenWeb();
            mainForm.currentWeb = web;

            return web;
        }

        public SPWeb GetSPWebFromQuickLaunchTreeNode(TreeNode node)
        {
            try
            {
                string webUrl = "http://" + mainForm.sharePointServerNameTextBox.Text;
                SPSite site = new SPSite(webUrl + GetURLFromNodeTag(node.Tag.ToString()));

                SPWeb web = site.OpenWeb();
                mainForm.currentWeb = web;

                return web;
            }
            catch
            {
                return null;
            }
        }
       
        /// <summary>
        /// Opens the site collection containing the Tag's URL, without opening a web or changing
        /// currentWeb.
        /// </summary>
        public SPSite GetSPSiteFromTreeNode(TreeNode node)
        {
            SPSite site = new SPSite(GetURLFromNodeTag(node.Tag.ToString()));

            return site;
        }

        public string GetGuidFromNodeTag(string tag)
        {
            int index = tag.IndexOf("~~");
            return tag.Substring(0, index);
        }

        public SPNavigationNode GetSPQuickLaunchNavigationNodeFromTreeNode(SPWeb currentWeb, TreeNode treeNode)
        {
            SPNavigationNodeCollection nodes = currentWeb.Navigation.QuickLaunch;
            // Resetting returnNode is required, because FindMatchingSPNavigationNode only fills
            // the field when it finds a match and otherwise returns what it already holds.
            returnNode = null;

            return FindMatchingSPNavigationNode(nodes, treeNode);
        }

        public SPNavigationNode GetSPTopNavigationNodeFromTreeNode(SPWeb currentWeb, TreeNode treeNode)
        {
            SPNavigationNodeCollection nodes = currentWeb.Navigation.TopNavigationBar;
            returnNode = null;

            return FindMatchingSPNavigationNode(nodes, treeNode);
        }

        /// <summary>
        /// Depth-first search for the navigation node whose Id text equals the identifier in the
        /// tree node's Tag. The recursive call's return value is ignored, because a match found
        /// deep inside is passed back up through returnNode.
        /// </summary>
        public SPNavigationNode FindMatchingSPNavigationNode(SPNavigationNodeCollection nodes, TreeNode treeNode)
        {
            try
            {
                foreach (SPNavigationNode node in nodes)
                {
                    if (node.Id.ToString() == GetGuidFromNodeTag(treeNode.Tag.ToString()))
                    {
                        returnNode = node;
                        break;
                    }

                    if (node.Children.Count > 0)
                    {
                        // Once returnNode is set, no further subtrees are searched, though the
                        // current loop keeps comparing the remaining siblings.
                        if (returnNode == null)
                        {
                            FindMatchingSPNavigationNode(node.Children, treeNode);
                        }
                    }
                }
            }
            catch
            {
            }

            return returnNode;
        }

        public string GetURLFromNodeTag(string tag)
        {
            int index = tag.IndexOf("~~");
            return tag.Substring(index + 2);
        }
    }
}
