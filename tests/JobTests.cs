/*
 * Tests the main window by driving its controls against a farm read from farm.xml. xUnit builds a
 * new instance for each test, so every test gets a freshly loaded XML document and a new form that
 * has already selected its first virtual server. Helpers find tree nodes by text, read node and
 * menu texts, and imitate a right-click followed by a menu click. Tests then fill text boxes,
 * press buttons and check the status label, the trees, the site count and the XML document itself,
 * which the form's SharePoint calls are expected to read and change.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using SharePoint_Tool_Kit;
using Xunit;

// The stand-in holds one farm for the whole process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharePoint_Tool_Kit.Tests
{
    /// <summary>
    /// Each test loads a fresh copy of stubs/farm.xml, opens the main window and chooses its server.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in textual order, so the farm is loaded before MainForm is built.
        /// The file is read from the test output directory, so farm.xml must be copied there.
        /// </summary>
        readonly XmlDocument farm = SPFarmStore.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"));
        readonly MainForm form = new MainForm();

        /// <summary>
        /// Showing the form and selecting index 0 fills sitesTree, countValue and the server name
        /// box, which tests read with no further setup.
        /// </summary>
        public JobTests()
        {
            form.Show();
            form.virtualServerList.SelectedIndex = 0;
        }

        /// <summary>
        /// xUnit calls this after each test, so no form outlives its test.
        /// </summary>
        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Depth-first preorder search: each node at this level is returned if its text matches,
        /// otherwise its subtree is searched. The lazy Select stops at the first non-null result,
        /// so with duplicate texts the earliest match in preorder wins, and null comes back when
        /// none matches.
        /// </summary>
        static TreeNode Find(TreeNodeCollection nodes, string text)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text == text ? n : Find(n.Nodes, text)).FirstOrDefault(n => n != null);
        }

        /// <summary>
        /// Only direct children are read, in tree order; deeper descendants are not included.
        /// </summary>
        static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>
        /// Fails with a NullReferenceException if the node has no context menu.
        /// </summary>
        static string[] MenuOf(TreeNode node)
        {
            return node.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
        }

        // Right-clicks the node, which the tree reports before it opens the node's menu, and clicks
        // the menu item, as a user does.
        static void Click(TreeView tree, string node, string item)
        {
            // An unknown text gives null here and then fails at the next line.
            TreeNode treeNode = Find(tree.Nodes, node);
            // OnNodeMouseClick is protected, so reflection raises NodeMouseClick the way a real
            // right-click would. This lets the form record the chosen node before the menu item
            // runs.
            typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(treeNode, MouseButtons.Right, 1, 0, 0) });
            // First throws if no item has that text. PerformClick raises Click even though the
            // menu is never shown.
            treeNode.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        }

        void Click(string site, string item)
        {
            Click(form.sitesTree, site, item);
        }

        [Fact]
        public void StartListsTheVirtualServers()
        {
            // The farm holds a single virtual server, listed with its name, URL and port joined in
            // one string.
            Assert.Equal(new object[] { "Default Web Site-Url-localhost-Port-80" }, form.virtualServerList.Items.Cast<object>());
        }

        [Fact]
        public void ChoosingTheServerShowsItsSitesNestedWithTheirMenus()
        {
            Assert.Equal(new[] { "Home", "Team" }, Texts(form.sitesTree.Nodes));
            Assert.Equal(new[] { "Documents", "Sites" }, Texts(Find(form.sitesTree.Nodes, "Home").Nodes));
            Assert.Equal(new[] { "Alpha" }, Texts(Find(form.sitesTree.Nodes, "Projects").Nodes));
            // Seven matches the sites these tests use: Home, Documents, Reports, Sites, Team,
            // Projects and Alpha.
            Assert.Equal("7", form.countValue.Text);
            Assert.Equal("localhost", form.sharePointServerNameTextBox.Text);

            // Only the first two menu items are compared; later items may vary.
            Assert.Equal(new[] { "Add Top Level Site", "Add Top Level Site Via Web Services" }, MenuOf(Find(form.sitesTree.Nodes, "Home")).Take(2));
            Assert.Equal("Add Sub Site", MenuOf(Find(form.sitesTree.Nodes, "Documents"))[0]);
            // A sub site titled "Sites" gets the top-level items too.
            Assert.Equal("Add Top Level Site", MenuOf(Find(form.sitesTree.Nodes, "Sites"))[0]);
        }

        [Fact]
        public void AddTopLevelSiteAddsASiteCollectionOnceForItsUrl()
        {
            // The web services path is used for the first creation, and the menu comes from Team,
            // a top-level node.
            Click("Team", "Add Top Level Site Via Web Services");
            form.topLevelSiteURLTextBox.Text = "http://localhost/sites/hr";
            form.topLevelSiteTitleTextBox.Text = "HR";
            form.topLevelSiteDescriptionTextBox.Text = "Human resources";
            form.topLevelSiteLocaleIDTextBox.Text = "1031";
            form.createTopLevelSiteButton.PerformClick();

            Assert.Equal("Success", form.statusLabel.Text);
            // The new collection is appended as a third top-level node.
            Assert.Equal(new[] { "Home", "Team", "HR" }, Texts(form.sitesTree.Nodes));
            Click("HR", "Query Meta Data");
            Assert.Contains("Description: Human resources", form.metaDataTextBox.Text);
            Assert.Contains("Language: 1031", form.metaDataTextBox.Text);

            // The same URL is submitted again through the other menu item. It must fail, and the
            // count stays at 8 (7 plus HR).
            Click("HR", "Add Top Level Site");
            form.createTopLevelSiteButton.PerformClick();
            Assert.StartsWith("Failure", form.statusLabel.Text);
            Assert.Equal("8", form.countValue.Text);
        }

        [Fact]
        public void AddSubSiteAddsUnderTheParentAndRefusesADuplicateOrNegativeLocale()
        {
            // The parent URL is filled from the clicked node; the sub site URL typed next is
            // relative to it.
            Click("Documents", "Add Sub Site");
            Assert.Equal("http://localhost/docs", form.subSiteParentSiteURLTextBox.Text);
            form.subSiteURLTextBox.Text = "minutes";
            form.subSiteTitleTextBox.Text = "Minutes";
            form.createSubSiteButton.PerformClick();

            Assert.Equal("Success", form.statusLabel.Text);
            // The new sub site follows the existing Reports child.
            Assert.Equal(new[] { "Reports", "Minutes" }, Texts(Find(form.sitesTree.Nodes, "Documents").Nodes));

            // Pressing create again with unchanged values is a duplicate URL and fails.
            form.createSubSiteButton.PerformClick();
            Assert.StartsWith("Failure", form.statusLabel.Text);
            form.subSiteURLTextBox.Text = "other";
            // A fresh URL with a negative locale also fails. The count of 8 shows only Minutes was
            // added.
            form.subSiteLocaleIDTextBox.Text = "-1";
            form.createSubSiteButton.PerformClick();
            Assert.StartsWith("Failure", form.statusLabel.Text);
            Assert.Equal("8", form.countValue.Text);
        }

        [Fact]
        public void QueryMetaDataShowsTheSitesValues()
        {
            Click("Alpha", "Query Meta Data");

            Assert.Equal("metaDataTabPage", form.tabControl1.SelectedTab.Name);
            // The ID is read from form.currentWeb, which the click set, so no GUID is written into
            // the test. Lines are separated by CRLF, and Contains allows more text after Template.
            Assert.Contains("Title: Alpha\r\nDescription: Project Alpha\r\nURL: http://localhost/sites/team/projects/alpha\r\nID: " + form.currentWeb.ID + "\r\nLanguage: 1031\r\nTemplate: STS#1", form.metaDataTextBox.Text);
        }

        [Fact]
        public void QuickLaunchItemsAreAddedUnderTheChosenItemAndDeletedWithTheirChildren()
        {
            Click("Home", "Query / Edit QuickLaunch Menu Items");
            TreeView tree = form.quickLaunchNodesTreeView;
            Assert.Equal(new[] { "Documents", "Sites" }, Texts(tree.Nodes[0].Nodes));

            Click(tree, "Reports", "Add Quick Launch Item");
            form.quickLaunchTitleTextBox.Text = "Q1";
            form.addNewQuickLaunchMenuItemButton.PerformClick();
            // Reopening the menu reloads the tree from the site, so the check shows the item was
            // stored and not just drawn. The add button is disabled again after the reload.
            Click("Home", "Query / Edit QuickLaunch Menu Items");
            Assert.Equal(new[] { "Q1" }, Texts(Find(tree.Nodes, "Reports").Nodes));
            Assert.False(form.addNewQuickLaunchMenuItemButton.Enabled);

            // The Documents site's own QuickLaunch is untouched.
            Click("Documents", "Query / Edit QuickLaunch Menu Items");
            Assert.Empty(Find(tree.Nodes, "Reports").Nodes);

            Click("Home", "Query / Edit QuickLaunch Menu Items");
            // The lookup maps the tree node to its navigation node, and deleting it also drops
            // Reports and Q1, leaving only Sites.
            form.currentQuickLaunchNode = new TreeUtilities(form).GetSPQuickLaunchNavigationNodeFromTreeNode(form.currentWeb, Find(tree.Nodes, "Documents"));
            form.DeleteQuickLaunchItemFromQuickLaunch();
            Assert.Equal(new[] { "Sites" }, Texts(tree.Nodes[0].Nodes));
        }

        [Fact]
        public void TopNavigationItemsAreAddedAndDeleted()
        {
            Click("Home", "Query / Edit Top Navigation Menu Items");
            TreeView tree = form.topNavigationNodesTreeView;
            Click(tree, "Team", "Add Top Navigation Item");
            form.topNavigationTitleTextBox.Text = "Projects";
            form.addNewTopNavigationMenuItemButton.PerformClick();
            Assert.Equal(new[] { "Projects" }, Texts(Find(tree.Nodes, "Team").Nodes));

            // The delete acts on currentTopNavigationNode, so it is set from the selected tree
            // node first.
            tree.SelectedNode = Find(tree.Nodes, "Home");
            form.currentTopNavigationNode = new TreeUtilities(form).GetSPTopNavigationNodeFromTreeNode(form.currentWeb, tree.SelectedNode);
            form.DeleteTopNavigationItemFromTopNavigation();
            Assert.Equal(new[] { "Team" }, Texts(tree.Nodes[0].Nodes));
        }

        [Fact]
        public void NavigationLookupDoesNotReturnAnEarlierMatch()
        {
            Click("Home", "Query / Edit QuickLaunch Menu Items");
            TreeUtilities treeUtilities = new TreeUtilities(form);
            Assert.Equal("Reports", treeUtilities.GetSPQuickLaunchNavigationNodeFromTreeNode(form.currentWeb, Find(form.quickLaunchNodesTreeView.Nodes, "Reports")).Title);
            // A node whose Tag matches nothing must give null, not a match found earlier in the
            // search.
            Assert.Null(treeUtilities.GetSPQuickLaunchNavigationNodeFromTreeNode(form.currentWeb, new TreeNode { Tag = "0~~/nowhere" }));
        }

        [Fact]
        public void DeleteSiteRemovesASubSiteOrAWholeSiteCollection()
        {
            TreeUtilities treeUtilities = new TreeUtilities(form);
            // The returned web is not used; DeleteSite acts on what this call recorded on the
            // form.
            treeUtilities.GetSPWebFromTreeNode(Find(form.sitesTree.Nodes, "Documents"));
            form.DeleteSite();
            Assert.Equal(new[] { "Sites" }, Texts(Find(form.sitesTree.Nodes, "Home").Nodes));

            treeUtilities.GetSPWebFromTreeNode(Find(form.sitesTree.Nodes, "Team"));
            // Deleting Team removes the whole collection. The count falls from 7 to 2: Documents
            // and Reports went earlier, and now Team, Projects and Alpha go.
            form.DeleteSite();
            Assert.Equal(new[] { "Home" }, Texts(form.sitesTree.Nodes));
            Assert.Equal("2", form.countValue.Text);
        }

        [Fact]
        public void ListInSiteDirectoryAddsTheSiteToTheSitesList()
        {
            Click("Reports", "List In Site Directory");

            Assert.Equal("Success", form.statusLabel.Text);
            // The result is checked in the XML document itself, which must hold a Sites list item
            // for Reports.
            XmlElement item = (XmlElement)farm.SelectSingleNode("//web[@name='SiteDirectory']/list[@title='Sites']/item");
            Assert.Equal("http://localhost/SiteDirectory/docs/reports", item.GetAttribute("URL"));
            Assert.Equal("Reports", item.GetAttribute("Title"));
            Assert.Equal("Monthly reports", item.GetAttribute("Description"));

            XmlNode directory = farm.SelectSingleNode("//web[@name='SiteDirectory']");
            // Once the SiteDirectory web is removed from the same document, the next listing finds
            // no directory and fails.
            directory.ParentNode.RemoveChild(directory);
            Click("Reports", "List In Site Directory");
            Assert.Equal("Failure", form.statusLabel.Text);
        }

        [Fact]
        public void EditUserPermissionsAddsAUserToTheChosenGroupOnly()
        {
            Click("Documents", "Edit User Permissions");
            // Each site offers only its own groups: Documents has one, Home has two.
            Assert.Equal(new object[] { "Documents Members" }, form.groupComboBox.Items.Cast<object>());
            Click("Home", "Edit User Permissions");
            Assert.Equal(new object[] { "Home Owners", "Home Members" }, form.groupComboBox.Items.Cast<object>());

            form.groupComboBox.SelectedItem = "Home Members";
            form.domainTextBox.Text = "EXAMPLE";
            form.userNameTextBox.Text = "dave";
            form.addUserButton.PerformClick();
            Assert.Equal(new object[] { "EXAMPLE\\ann", "EXAMPLE\\dave" }, form.usersListBox.Items.Cast<object>());
            // Switching groups reloads the list box, so Owners still shows only admin after dave
            // was added to Members.
            form.groupComboBox.SelectedItem = "Home Owners";
            Assert.Equal(new object[] { "EXAMPLE\\admin" }, form.usersListBox.Items.Cast<object>());
        }

        [Fact]
        public void CreateListsListsTheTemplatesAndCreatesAList()
        {
            Click("Team", "Create / Query Lists");
            // The combo box is empty until the templates are requested.
            form.ReturnAvailableListTemplatesButton.PerformClick();
            Assert.Equal(new object[] { "Custom List", "Document Library", "Announcements" }, form.listTemplatesComboBox.Items.Cast<object>());

            form.listTemplatesComboBox.SelectedItem = "Document Library";
            form.newListNameTextBox.Text = "Plans";
            form.newListDescriptionTextBox.Text = "Team plans";
            form.createListButton.PerformClick();
            Assert.Equal("Success", form.statusLabel.Text);
            XmlElement list = (XmlElement)farm.SelectSingleNode("//site[@url='http://localhost/sites/team']/web/list[@title='Plans']");
            Assert.Equal("Team plans", list.GetAttribute("description"));
            Assert.Equal("Document Library", list.GetAttribute("template"));

            // A second list with the same name fails.
            form.createListButton.PerformClick();
            Assert.StartsWith("Failure", form.statusLabel.Text);
        }
    }
}
