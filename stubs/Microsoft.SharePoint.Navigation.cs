// Stand-in for the SharePoint server object model (Microsoft.SharePoint.Navigation): a web's
// QuickLaunch and top navigation bar, kept on the in-memory farm that SPFarmStore holds.
using System.Xml;

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        readonly SPWeb web;

        internal SPNavigation(SPWeb web)
        {
            this.web = web;
        }

        // A web that uses the shared navigation shows its parent's top navigation bar.
        public bool UseShared
        {
            get { return web.Element.GetAttribute("useShared") == "true"; }
            set { web.Element.SetAttribute("useShared", value ? "true" : "false"); }
        }

        public SPNavigationNodeCollection QuickLaunch => Bar("quickLaunch", "Quick Launch");

        public SPNavigationNodeCollection TopNavigationBar => UseShared && web.ParentWeb != null ? web.ParentWeb.Navigation.TopNavigationBar : Bar("topNavigation", "Top Navigation");

        // A web made without this bar gets an empty one on first use.
        SPNavigationNodeCollection Bar(string name, string title)
        {
            XmlElement bar = web.Element[name];
            if (bar == null)
            {
                bar = (XmlElement)web.Element.AppendChild(SPFarmStore.NewElement(name, "title", title));
                SPFarmStore.SetNodeId(bar);
            }
            return new SPNavigationNodeCollection(bar);
        }
    }

    public class SPNavigationNodeCollection : SPElementCollection<SPNavigationNode>
    {
        internal SPNavigationNodeCollection(XmlElement owner) : base(owner, "node", e => new SPNavigationNode(e))
        {
        }

        // The node that holds this collection: for a bar, the bar's own node with its title.
        public SPNavigationNode Parent => new SPNavigationNode(Owner);

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            Append(node.Element);
            SPFarmStore.SetNodeId(node.Element);
            return node;
        }
    }

    public class SPNavigationNode
    {
        internal readonly XmlElement Element;

        internal SPNavigationNode(XmlElement element)
        {
            Element = element;
        }

        // A node made here joins a bar when a collection adds it.
        public SPNavigationNode(string title, string url) : this(SPFarmStore.NewElement("node", "title", title, "url", url))
        {
        }

        public int Id => int.Parse(Element.GetAttribute("id"));

        public string Title => Element.GetAttribute("title");

        public string Url => Element.GetAttribute("url");

        public SPNavigationNodeCollection Children => new SPNavigationNodeCollection(Element);

        // Deletes the node with its children.
        public void Delete()
        {
            Element.ParentNode.RemoveChild(Element);
        }
    }
}
