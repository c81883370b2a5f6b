/*
 * Creates a SharePoint subsite under a parent site, and separately adds an item describing a site
 * to the "Sites" list of a site directory. Both methods catch every exception and return a status
 * string instead of throwing; they share no state and neither calls the other.
 */
using System;
using Microsoft.SharePoint;
using System.ComponentModel;
using System.Web.Services;
using System.Xml.Serialization;

namespace SharePoint_Tool_Kit
{
    class CreateSiteWebServiceClass
    {
        #region WebMethods
        public string CreateWSSSite(string parentSiteURL, string url, string name, string description, int localeID, string template, bool useUniquePermissions )
        {
            try
            {
                using (SPSite oSite = new SPSite(parentSiteURL))
                using (SPWeb parentWeb = oSite.OpenWeb())
                {
                    // Lets the subsite creation below write through this SPWeb without
                    // SharePoint's request security validation.
                    parentWeb.AllowUnsafeUpdates = true;

                    SPWebCollection subsites = parentWeb.Webs;

                    // localeID must be non-negative; Convert.ToUInt32 throws OverflowException on a
                    // negative value, which surfaces as Failure.
                    using (SPWeb oWeb = subsites.Add(url, name, description, Convert.ToUInt32(localeID), template, useUniquePermissions, false ))
                    {
                        // Makes the new subsite use its parent's shared top navigation.
                        oWeb.Navigation.UseShared = true;
                    }
                    return "Success";
                }
            }
            catch (Exception ex)
            {
                // A null-reference error thrown from SPSite's Features getter counts as Success;
                // the match depends on the exact English message text, so any other wording falls
                // to Failure.
                if (ex.Message == "Object reference not set to an instance of an object." && ex.StackTrace.Contains("at Microsoft.SharePoint.SPSite.get_Features()"))
                {
                    return "Success";
                }
                else
                {
                    // Message and stack trace are appended with no separator.
                    return "Failure" + ex.Message + ex.StackTrace;
                }
            }
        }

        public string RegisterInSiteDirectory(string serverName, string siteDirectoryURL, string url, string title, string description)
        {
            try
            {
                using (SPSite oSite = new SPSite("http://" + serverName + "/" + siteDirectoryURL))
                using (SPWeb siteDirectoryWeb = oSite.OpenWeb())
                {
                    // A missing "Sites" list or column throws, which ends in Failure.
                    SPListItem oItem = siteDirectoryWeb.Lists["Sites"].Items.Add();
                    oItem["URL"] = "http://" + serverName + "/" + siteDirectoryURL + "/" + url;
                    oItem["Title"] = title;
                    oItem["Description"] = description;
                    oItem.Update();
                    return "Success";
                }
            }
            catch (Exception)
            {
                // Exception details are discarded, unlike CreateWSSSite.
                return "Failure";
            }
        }
        #endregion
    }
}
