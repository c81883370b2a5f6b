using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SharePoint_Tool_Kit
{
    partial class MainForm
    {
        public ComboBox virtualServerList, groupComboBox, listTemplatesComboBox;
        public Label countValue, statusLabel;
        public TreeView sitesTree, quickLaunchNodesTreeView, topNavigationNodesTreeView;
        public TabControl tabControl1;
        public TextBox sharePointServerNameTextBox, metaDataTextBox;
        public TextBox topLevelSiteURLTextBox, topLevelSiteTitleTextBox, topLevelSiteDescriptionTextBox, topLevelSiteLocaleIDTextBox, topLevelSiteTemplateTextBox, ownerLoginTextBox, ownerNameTextBox, ownerEmailTextBox;
        public TextBox subSiteParentSiteURLTextBox, subSiteURLTextBox, subSiteTitleTextBox, subSiteDescriptionTextBox, subSiteLocaleIDTextBox, subSiteTemplateTextBox;
        public CheckBox uniquePermissionsCheckBox;
        public TextBox quickLaunchTitleTextBox, quickLaunchURLTextBox, topNavigationTitleTextBox, topNavigationURLTextBox;
        public ListBox usersListBox;
        public TextBox domainTextBox, userNameTextBox, displayNameTextBox, emailAddressTextBox, notesTextBox, newListNameTextBox, newListDescriptionTextBox;
        public Button createTopLevelSiteButton, createSubSiteButton, addNewQuickLaunchMenuItemButton, addNewTopNavigationMenuItemButton, addUserButton, ReturnAvailableListTemplatesButton, createListButton;

        private void InitializeComponent()
        {
            Text = "SharePoint Tool Kit";
            ClientSize = new Size(960, 600);

            virtualServerList = Place(this, "Virtual server", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 10, 10, 300);
            sharePointServerNameTextBox = Place(this, "Server name", new TextBox { ReadOnly = true }, 450, 10, 120);
            countValue = Place(this, "Number of sites", new Label(), 710, 10, 100);
            sitesTree = new TreeView { Bounds = new Rectangle(10, 45, 300, 500) };
            tabControl1 = new TabControl { Bounds = new Rectangle(320, 45, 630, 500) };
            statusLabel = new Label { Bounds = new Rectangle(10, 555, 940, 40), AutoEllipsis = true };
            Controls.AddRange(new Control[] { sitesTree, tabControl1, statusLabel });

            TabPage page = AddPage("topLevelSitesTabPage", "Top Level Sites");
            topLevelSiteURLTextBox = AddRow(page, "URL", new TextBox());
            topLevelSiteTitleTextBox = AddRow(page, "Title", new TextBox());
            topLevelSiteDescriptionTextBox = AddRow(page, "Description", new TextBox());
            topLevelSiteLocaleIDTextBox = AddRow(page, "Locale ID", new TextBox { Text = "1033" });
            topLevelSiteTemplateTextBox = AddRow(page, "Template", new TextBox { Text = "STS#0" });
            ownerLoginTextBox = AddRow(page, "Owner login", new TextBox());
            ownerNameTextBox = AddRow(page, "Owner name", new TextBox());
            ownerEmailTextBox = AddRow(page, "Owner email", new TextBox());
            createTopLevelSiteButton = AddRow(page, "", new Button { Text = "Create Top Level Site" });

            page = AddPage("subSitesTabPage", "Sub Sites");
            subSiteParentSiteURLTextBox = AddRow(page, "Parent site URL", new TextBox());
            subSiteURLTextBox = AddRow(page, "URL name", new TextBox());
            subSiteTitleTextBox = AddRow(page, "Title", new TextBox());
            subSiteDescriptionTextBox = AddRow(page, "Description", new TextBox());
            subSiteLocaleIDTextBox = AddRow(page, "Locale ID", new TextBox { Text = "1033" });
            subSiteTemplateTextBox = AddRow(page, "Template", new TextBox { Text = "STS#0" });
            uniquePermissionsCheckBox = AddRow(page, "", new CheckBox { Text = "Use unique permissions" });
            createSubSiteButton = AddRow(page, "", new Button { Text = "Create Sub Site" });

            page = AddPage("metaDataTabPage", "Meta Data");
            metaDataTextBox = AddRow(page, "Site", new TextBox { Multiline = true, ReadOnly = true, Height = 120 });

            page = AddPage("quickLaunchTabPage", "QuickLaunch");
            quickLaunchNodesTreeView = AddRow(page, "Items", new TreeView { Height = 260 });
            quickLaunchTitleTextBox = AddRow(page, "Title", new TextBox());
            quickLaunchURLTextBox = AddRow(page, "URL", new TextBox());
            addNewQuickLaunchMenuItemButton = AddRow(page, "", new Button { Text = "Add QuickLaunch Menu Item", Enabled = false });

            page = AddPage("topNavigationTabPage", "Top Navigation");
            topNavigationNodesTreeView = AddRow(page, "Items", new TreeView { Height = 260 });
            topNavigationTitleTextBox = AddRow(page, "Title", new TextBox());
            topNavigationURLTextBox = AddRow(page, "URL", new TextBox());
            addNewTopNavigationMenuItemButton = AddRow(page, "", new Button { Text = "Add Top Navigation Menu Item", Enabled = false });

            page = AddPage("usersTabPage", "Users");
            groupComboBox = AddRow(page, "Group", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            usersListBox = AddRow(page, "Users", new ListBox { Height = 120 });
            domainTextBox = AddRow(page, "Domain", new TextBox());
            userNameTextBox = AddRow(page, "User name", new TextBox());
            displayNameTextBox = AddRow(page, "Display name", new TextBox());
            emailAddressTextBox = AddRow(page, "Email address", new TextBox());
            notesTextBox = AddRow(page, "Notes", new TextBox());
            addUserButton = AddRow(page, "", new Button { Text = "Add User To Group" });

            page = AddPage("listsTabPage", "Lists");
            ReturnAvailableListTemplatesButton = AddRow(page, "", new Button { Text = "Return Available List Templates", Enabled = false });
            listTemplatesComboBox = AddRow(page, "List template", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            newListNameTextBox = AddRow(page, "List name", new TextBox());
            newListDescriptionTextBox = AddRow(page, "Description", new TextBox());
            createListButton = AddRow(page, "", new Button { Text = "Create List" });

            virtualServerList.SelectedIndexChanged += virtualServerList_SelectedIndexChanged;
            sitesTree.NodeMouseClick += treeView_NodeMouseClick;
            quickLaunchNodesTreeView.NodeMouseClick += treeView_NodeMouseClick;
            topNavigationNodesTreeView.NodeMouseClick += treeView_NodeMouseClick;
            createTopLevelSiteButton.Click += createTopLevelSiteButton_Click;
            createSubSiteButton.Click += createSubSiteButton_Click;
            addNewQuickLaunchMenuItemButton.Click += addNewQuickLaunchMenuItemButton_Click;
            addNewTopNavigationMenuItemButton.Click += addNewTopNavigationMenuItemButton_Click;
            groupComboBox.SelectedIndexChanged += groupComboBox_SelectedIndexChanged;
            addUserButton.Click += addUserButton_Click;
            ReturnAvailableListTemplatesButton.Click += ReturnAvailableListTemplatesButton_Click;
            createListButton.Click += createListButton_Click;
        }

        private TabPage AddPage(string name, string text)
        {
            TabPage page = new TabPage(text) { Name = name };
            tabControl1.TabPages.Add(page);
            return page;
        }

        // Places a label and, beside it, its control.
        private T Place<T>(Control parent, string label, T control, int left, int top, int width) where T : Control
        {
            parent.Controls.Add(new Label { Text = label, Left = left, Top = top + 3, Width = 120 });
            control.SetBounds(left + 125, top, width, control.Height);
            parent.Controls.Add(control);
            return control;
        }

        // Places a label and its control on a new row below the page's other controls.
        private T AddRow<T>(TabPage page, string label, T control) where T : Control
        {
            int top = page.Controls.Count == 0 ? 10 : page.Controls.Cast<Control>().Max(c => c.Bottom) + 6;
            return Place(page, label, control, 10, top, 320);
        }
    }
}
