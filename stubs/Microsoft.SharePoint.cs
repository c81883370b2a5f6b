// Stand-in for the SharePoint server object model (Microsoft.SharePoint): only the members that
// src/ calls, each working on one in-memory farm that SPFarmStore loads from an XML file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Holds the farm: the file named by SHAREPOINT_FARM, else farm.xml beside the program, loaded
    /// on first use. Sites and webs get a Guid and navigation nodes a whole-number id as they load.
    /// </summary>
    public static class SPFarmStore
    {
        static XmlDocument farm;
        static int lastNodeId;

        internal static XmlDocument Farm
        {
            get
            {
                if (farm == null)
                {
                    Load(Environment.GetEnvironmentVariable("SHAREPOINT_FARM") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"));
                }
                return farm;
            }
        }

        /// <summary>
        /// Replaces the farm with the one in the file, and returns it so that tests can read it.
        /// </summary>
        public static XmlDocument Load(string path)
        {
            farm = new XmlDocument();
            farm.Load(path);
            foreach (XmlElement element in farm.SelectNodes("//site|//web"))
            {
                element.SetAttribute("id", Guid.NewGuid().ToString());
            }
            foreach (XmlElement element in farm.SelectNodes("//quickLaunch|//topNavigation|//node"))
            {
                SetNodeId(element);
            }
            return farm;
        }

        internal static void SetNodeId(XmlElement element)
        {
            element.SetAttribute("id", (++lastNodeId).ToString());
        }

        /// <summary>
        /// A new element of the farm, not yet placed, with its attributes given as name, value pairs.
        /// </summary>
        internal static XmlElement NewElement(string name, params string[] attributes)
        {
            XmlElement element = Farm.CreateElement(name);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                element.SetAttribute(attributes[i], attributes[i + 1]);
            }
            return element;
        }

        /// <summary>
        /// True where url is prefix itself or lies below it at a "/" boundary.
        /// </summary>
        internal static bool UrlStartsWith(string url, string prefix)
        {
            return url.Equals(prefix, StringComparison.OrdinalIgnoreCase) || url.StartsWith(prefix.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The child elements of one farm element that have a given name, each wrapped in its class.
    /// </summary>
    public class SPElementCollection<T> : IEnumerable<T>
    {
        internal readonly XmlElement Owner;
        readonly string name;
        readonly Func<XmlElement, T> wrap;

        internal SPElementCollection(XmlElement owner, string name, Func<XmlElement, T> wrap)
        {
            Owner = owner;
            this.name = name;
            this.wrap = wrap;
        }

        IEnumerable<XmlElement> Elements => Owner.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name);

        public int Count => Elements.Count();

        public T this[int index] => wrap(Elements.ElementAt(index));

        XmlElement FirstWith(string attribute, string value)
        {
            return Elements.FirstOrDefault(e => string.Equals(e.GetAttribute(attribute), value, StringComparison.OrdinalIgnoreCase));
        }

        internal bool Has(string attribute, string value)
        {
            return FirstWith(attribute, value) != null;
        }

        /// <summary>
        /// The item whose attribute has the value; throws where none has, as a server does.
        /// </summary>
        internal T Find(string attribute, string value)
        {
            XmlElement element = FirstWith(attribute, value);
            if (element == null)
            {
                throw new ArgumentException(value + " was not found.");
            }
            return wrap(element);
        }

        internal XmlElement Append(XmlElement element)
        {
            return (XmlElement)Owner.AppendChild(element);
        }

        // Enumerates a copy, so that a caller may change the farm as it goes.
        public IEnumerator<T> GetEnumerator()
        {
            return Elements.Select(wrap).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPSite : IDisposable
    {
        readonly XmlElement element;
        readonly string requestUrl;

        internal SPSite(XmlElement element)
        {
            this.element = element;
            requestUrl = Url;
        }

        /// <summary>
        /// The site whose url starts the given one at a "/" boundary, the longest where several do.
        /// </summary>
        public SPSite(string requestUrl)
        {
            element = SPFarmStore.Farm.SelectNodes("//site").Cast<XmlElement>().Where(s => SPFarmStore.UrlStartsWith(requestUrl, s.GetAttribute("url"))).OrderByDescending(s => s.GetAttribute("url").Length).FirstOrDefault();
            if (element == null)
            {
                throw new FileNotFoundException("There is no site collection at " + requestUrl + ".");
            }
            this.requestUrl = requestUrl;
        }

        public SPSite(Guid id) : this((XmlElement)SPFarmStore.Farm.SelectSingleNode("//site[@id='" + id + "']") ?? throw new FileNotFoundException("There is no site collection " + id + "."))
        {
        }

        public Guid ID => new Guid(element.GetAttribute("id"));

        public string Url => element.GetAttribute("url");

        /// <summary>
        /// The deepest web whose url starts the url this site was opened with.
        /// </summary>
        public SPWeb OpenWeb()
        {
            SPWeb web = new SPWeb(element["web"]);
            SPWeb child;
            while ((child = web.Webs.FirstOrDefault(w => SPFarmStore.UrlStartsWith(requestUrl, w.Url))) != null)
            {
                web = child;
            }
            return web;
        }

        // Deletes the site collection with all its webs.
        public void Delete()
        {
            element.ParentNode.RemoveChild(element);
        }

        // Nothing to release: the farm is held in memory.
        public void Dispose()
        {
        }
    }

    public class SPSiteCollection : SPElementCollection<SPSite>
    {
        internal SPSiteCollection(XmlElement server) : base(server, "site", e => new SPSite(e))
        {
        }

        /// <summary>
        /// Makes a site collection and its root web; refuses a url that the server has already.
        /// </summary>
        public SPSite Add(string url, string title, string description, uint localeId, string template, string ownerLogin, string ownerName, string ownerEmail)
        {
            if (Has("url", url))
            {
                throw new ArgumentException("A site collection already exists at " + url + ".");
            }
            XmlElement site = Append(SPFarmStore.NewElement("site", "url", url, "id", Guid.NewGuid().ToString(), "ownerLogin", ownerLogin, "ownerName", ownerName, "ownerEmail", ownerEmail));
            site.AppendChild(SPFarmStore.NewElement("web", "title", title, "description", description, "language", localeId.ToString(), "template", template, "id", Guid.NewGuid().ToString()));
            return new SPSite(site);
        }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XmlElement Element;

        internal SPWeb(XmlElement element)
        {
            Element = element;
        }

        public Guid ID => new Guid(Element.GetAttribute("id"));

        public string Title => Element.GetAttribute("title");

        public string Description => Element.GetAttribute("description");

        public uint Language => uint.Parse(Element.GetAttribute("language"));

        public string WebTemplate => Element.GetAttribute("template");

        public bool AllowUnsafeUpdates { get; set; }

        public SPSite Site => new SPSite((XmlElement)Element.SelectSingleNode("ancestor::site"));

        public SPWeb ParentWeb => Element.ParentNode.Name == "web" ? new SPWeb((XmlElement)Element.ParentNode) : null;

        // A root web stands at its site's url, a sub site at its parent's url and its name.
        public string Url => ParentWeb == null ? Site.Url : ParentWeb.Url + "/" + Element.GetAttribute("name");

        public SPWebCollection Webs => new SPWebCollection(Element);

        public SPNavigation Navigation => new SPNavigation(this);

        public SPListCollection Lists => new SPListCollection(Element);

        // A web made without unique permissions has its parent's groups.
        public SPGroupCollection Groups => Element.GetAttribute("inheritsPermissions") == "true" ? ParentWeb.Groups : new SPGroupCollection(Element);

        // Every web offers the list templates of the farm.
        public SPListTemplateCollection ListTemplates => new SPListTemplateCollection(Element.OwnerDocument.DocumentElement);

        // Deletes the web with its sub sites.
        public void Delete()
        {
            Element.ParentNode.RemoveChild(Element);
        }

        // Nothing to release: the farm is held in memory.
        public void Dispose()
        {
        }
    }

    public class SPWebCollection : SPElementCollection<SPWeb>
    {
        internal SPWebCollection(XmlElement web) : base(web, "web", e => new SPWeb(e))
        {
        }

        /// <summary>
        /// Makes a sub site; refuses a name that the parent web has already, as a server does.
        /// </summary>
        public SPWeb Add(string name, string title, string description, uint localeId, string template, bool useUniquePermissions, bool convertIfThere)
        {
            if (Has("name", name))
            {
                throw new ArgumentException("The web site address " + name + " is already in use.");
            }
            return new SPWeb(Append(SPFarmStore.NewElement("web", "name", name, "title", title, "description", description, "language", localeId.ToString(), "template", template, "id", Guid.NewGuid().ToString(), "inheritsPermissions", useUniquePermissions ? "false" : "true")));
        }
    }

    public class SPListCollection : SPElementCollection<SPList>
    {
        internal SPListCollection(XmlElement web) : base(web, "list", e => new SPList(e))
        {
        }

        public SPList this[string title] => Find("title", title);

        /// <summary>
        /// Makes a list from the template; refuses a title that the web has already.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplate template)
        {
            if (Has("title", title))
            {
                throw new ArgumentException("A list titled " + title + " already exists.");
            }
            Guid id = Guid.NewGuid();
            Append(SPFarmStore.NewElement("list", "title", title, "description", description, "template", template.Name, "id", id.ToString()));
            return id;
        }
    }

    public class SPList
    {
        readonly XmlElement element;

        internal SPList(XmlElement element)
        {
            this.element = element;
        }

        public SPListItemCollection Items => new SPListItemCollection(element);
    }

    public class SPListItemCollection
    {
        readonly XmlElement list;

        internal SPListItemCollection(XmlElement list)
        {
            this.list = list;
        }

        // The new item joins the list when it is updated.
        public SPListItem Add()
        {
            return new SPListItem(list, SPFarmStore.NewElement("item"));
        }
    }

    public class SPListItem
    {
        readonly XmlElement list;
        readonly XmlElement element;

        internal SPListItem(XmlElement list, XmlElement element)
        {
            this.list = list;
            this.element = element;
        }

        public object this[string field]
        {
            set { element.SetAttribute(field, Convert.ToString(value)); }
        }

        public void Update()
        {
            list.AppendChild(element);
        }
    }

    public class SPListTemplateCollection : SPElementCollection<SPListTemplate>
    {
        internal SPListTemplateCollection(XmlElement farm) : base(farm, "listTemplate", e => new SPListTemplate(e))
        {
        }

        public SPListTemplate this[string name] => Find("name", name);
    }

    public class SPListTemplate
    {
        readonly XmlElement element;

        internal SPListTemplate(XmlElement element)
        {
            this.element = element;
        }

        public string Name => element.GetAttribute("name");
    }

    public class SPGroupCollection : SPElementCollection<SPGroup>
    {
        internal SPGroupCollection(XmlElement web) : base(web, "group", e => new SPGroup(e))
        {
        }

        public SPGroup this[string name] => Find("name", name);
    }

    public class SPGroup
    {
        readonly XmlElement element;

        internal SPGroup(XmlElement element)
        {
            this.element = element;
        }

        public string Name => element.GetAttribute("name");

        public SPElementCollection<SPUser> Users => new SPElementCollection<SPUser>(element, "user", e => new SPUser(e));

        public void AddUser(string loginName, string email, string name, string notes)
        {
            element.AppendChild(SPFarmStore.NewElement("user", "login", loginName, "email", email, "name", name, "notes", notes));
        }
    }

    public class SPUser
    {
        readonly XmlElement element;

        internal SPUser(XmlElement element)
        {
            this.element = element;
        }

        public string LoginName => element.GetAttribute("login");
    }
}
