/*
 * Fills the virtual server list from the farm, then reacts to the user's choices: site changes go
 * to the farm through SPGlobalAdmin or CreateSiteWebServiceClass, and navigation, group and list
 * work runs against currentWeb and the current navigation nodes. These fields are public and set
 * outside this class, so each method that reads them needs the matching one set first. After most
 * changes the affected tree is rebuilt through treeUtilities, and the result or error text goes to
 * statusLabel.
 */
using System;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;

namespace SharePoint_Tool_Kit
{
    /// <summary>
    /// The main window: the farm's virtual servers, the chosen one's sites in sitesTree, and a page
    /// for each job that a site's right-click menu (built by TreeUtilities) starts.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// The web that the site, navigation, user and list handlers act on; it must be set before
        /// any of them runs.
        /// </summary>
        public SPWeb currentWeb;
        public SPNavigationNode currentQuickLaunchNode;
        public SPNavigationNode currentTopNavigationNode;
        /// <summary>
        /// Needs the form's controls, so it is made only after InitializeComponent.
        /// </summary>
        TreeUtilities treeUtilities;

        public MainForm()
        {
            InitializeComponent();
            treeUtilities = new TreeUtilities(this);

            // Listed in the form that PopulateTreeWithSiteNodes matches against.
            SPGlobalAdmin spGlobalAdmin = new SPGlobalAdmin();
            foreach (SPVirtualServer server in spGlobalAdmin.VirtualServers)
            {
                virtualServerList.Items.Add(server.Description + "-Url-" + server.Url + "-Port-" + server.Port);
            }
        }

        private void virtualServerList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilds the site tree for the newly chosen server.
            treeUtilities.PopulateTreeWithSiteNodes(ref sitesTree);
        }

        // A right click selects its node too, since the menu items act on the selected node.
        private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            ((TreeView)sender).SelectedNode = e.Node;
        }

        /// <summary>
        /// Runs one change on the farm and shows Success, or Failure with the reason, in statusLabel.
        /// </summary>
        private void ShowAnswer(Action change)
        {
            // Catches every exception, so the form stays open after any failed change.
            try
            {
                change();
                // Reached only when change returned without throwing.
                statusLabel.Text = "Success";
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Failure: " + ex.Message;
            }
        }

        /// <summary>
        /// If no server is chosen, SelectedIndex is -1 and the indexer throws; a non-numeric locale
        /// makes Convert.ToUInt32 throw; ShowAnswer reports either as Failure.
        /// </summary>
        private void createTopLevelSiteButton_Click(object sender, EventArgs e)
        {
            // virtualServerList holds the servers in the order that VirtualServers yields them.
            ShowAnswer(() => new SPGlobalAdmin().VirtualServers[virtualServerList.SelectedIndex].Sites.Add(topLevelSiteURLTextBox.Text, topLevelSiteTitleTextBox.Text, topLevelSiteDescriptionTextBox.Text, Convert.ToUInt32(topLevelSiteLocaleIDTextBox.Text), topLevelSiteTemplateTextBox.Text, ownerLoginTextBox.Text, ownerNameTextBox.Text, ownerEmailTextBox.Text));
            // Runs whether the add worked or not.
            treeUtilities.PopulateTreeWithSiteNodes(ref sitesTree);
        }

        private void createSubSiteButton_Click(object sender, EventArgs e)
        {
            CreateSiteWebServiceClass webService = new CreateSiteWebServiceClass();
            int localeID;
            // A locale ID that is not a number never reaches the web service.
            if (int.TryParse(subSiteLocaleIDTextBox.Text, out localeID))
            {
                // Shows whatever text the web service returns.
                statusLabel.Text = webService.CreateWSSSite(subSiteParentSiteURLTextBox.Text, subSiteURLTextBox.Text, subSiteTitleTextBox.Text, subSiteDescriptionTextBox.Text, localeID, subSiteTemplateTextBox.Text, uniquePermissionsCheckBox.Checked);
            }
            else
            {
                statusLabel.Text = "Failure: the locale ID is not a number.";
            }
            treeUtilities.PopulateTreeWithSiteNodes(ref sitesTree);
        }

        public void PopulateSiteMetaData()
        {
            // Multiline TextBox lines are split by "\r\n", giving one property per line.
            metaDataTextBox.Text = "Title: " + currentWeb.Title + "\r\nDescription: " + currentWeb.Description + "\r\nURL: " + currentWeb.Url
                + "\r\nID: " + currentWeb.ID + "\r\nLanguage: " + currentWeb.Language + "\r\nTemplate: " + currentWeb.WebTemplate;
            // Found by the tab page's Name set in the designer.
            tabControl1.SelectTab("metaDataTabPage");
        }

        /// <summary>
        /// Deletes currentWeb; a top-level site goes with its whole site collection.
        /// </summary>
        public void DeleteSite()
        {
            // The root web has no parent web.
            if (currentWeb.ParentWeb == null)
            {
                currentWeb.Site.Delete();
            }
            else
            {
                currentWeb.Delete();
            }
            // Rebuilds the tree so the deleted site no longer shows.
            treeUtilities.PopulateTreeWithSiteNodes(ref sitesTree);
        }

        public void ListInSiteDirectory()
        {
            CreateSiteWebServiceClass webService = new CreateSiteWebServiceClass();
            // The site directory is given the site's url relative to the server.
            statusLabel.Text = webService.RegisterInSiteDirectory(sharePointServerNameTextBox.Text, "SiteDirectory", new Uri(currentWeb.Url).AbsolutePath.TrimStart('/'), currentWeb.Title, currentWeb.Description);
        }

        public void DeleteQuickLaunchItemFromQuickLaunch()
        {
            // Removes the node together with its children.
            currentQuickLaunchNode.Delete();
            treeUtilities.PopulateQuickLaunchTree(currentWeb);
        }

        private void addNewQuickLaunchMenuItemButton_Click(object sender, EventArgs e)
        {
            // Adds the new item after the selected node's existing children; choosing the bar node
            // itself makes it a top-level item.
            currentQuickLaunchNode.Children.AddAsLast(new SPNavigationNode(quickLaunchTitleTextBox.Text, quickLaunchURLTextBox.Text));
            treeUtilities.PopulateQuickLaunchTree(currentWeb);
        }

        public void DeleteTopNavigationItemFromTopNavigation()
        {
            currentTopNavigationNode.Delete();
            treeUtilities.PopulateTopNavigationTree(currentWeb);
        }

        private void addNewTopNavigationMenuItemButton_Click(object sender, EventArgs e)
        {
            currentTopNavigationNode.Children.AddAsLast(new SPNavigationNode(topNavigationTitleTextBox.Text, topNavigationURLTextBox.Text));
            treeUtilities.PopulateTopNavigationTree(currentWeb);
        }

        /// <summary>
        /// Appends to whatever groupComboBox already holds, so earlier names stay.
        /// </summary>
        public void PopulateUserGroupsForCurrentSite()
        {
            // A web that inherits permissions lists its parent's groups.
            foreach (SPGroup group in currentWeb.Groups)
            {
                groupComboBox.Items.Add(group.Name);
            }
        }

        private void groupComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Cleared first so choosing a group again does not repeat its users.
            usersListBox.Items.Clear();
            // The indexer throws where no group has this name.
            foreach (SPUser user in currentWeb.Groups[groupComboBox.Text].Users)
            {
                usersListBox.Items.Add(user.LoginName);
            }
        }

        private void addUserButton_Click(object sender, EventArgs e)
        {
            ShowAnswer(() =>
            {
                currentWeb.Groups[groupComboBox.Text].AddUser(domainTextBox.Text + "\\" + userNameTextBox.Text, emailAddressTextBox.Text, displayNameTextBox.Text, notesTextBox.Text);
                // Reruns the group handler to refresh usersListBox, and only after the add
                // succeeded.
                groupComboBox_SelectedIndexChanged(sender, e);
            });
        }

        private void ReturnAvailableListTemplatesButton_Click(object sender, EventArgs e)
        {
            listTemplatesComboBox.Items.Clear();
            foreach (SPListTemplate template in currentWeb.ListTemplates)
            {
                listTemplatesComboBox.Items.Add(template.Name);
            }
        }

        private void createListButton_Click(object sender, EventArgs e)
        {
            // The template is looked up by its shown name; with none chosen the lookup throws, as
            // does a title the web already has, and ShowAnswer reports the Failure.
            ShowAnswer(() => currentWeb.Lists.Add(newListNameTextBox.Text, newListDescriptionTextBox.Text, currentWeb.ListTemplates[listTemplatesComboBox.Text]));
        }
    }
}
