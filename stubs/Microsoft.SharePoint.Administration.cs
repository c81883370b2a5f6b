// Stand-in for the SharePoint server object model (Microsoft.SharePoint.Administration): the
// farm's virtual servers, read from the in-memory farm that SPFarmStore holds.
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public class SPGlobalAdmin
    {
        public SPVirtualServerCollection VirtualServers => new SPVirtualServerCollection(SPFarmStore.Farm.DocumentElement);
    }

    public class SPVirtualServerCollection : SPElementCollection<SPVirtualServer>
    {
        internal SPVirtualServerCollection(XmlElement farm) : base(farm, "server", e => new SPVirtualServer(e))
        {
        }
    }

    public class SPVirtualServer
    {
        readonly XmlElement element;

        internal SPVirtualServer(XmlElement element)
        {
            this.element = element;
        }

        public string Description => element.GetAttribute("description");

        // The server's name: the program shows it and puts "http://" before it.
        public string Url => element.GetAttribute("url");

        public int Port => int.Parse(element.GetAttribute("port"));

        public SPSiteCollection Sites => new SPSiteCollection(element);
    }
}
