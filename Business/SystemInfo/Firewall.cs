using System.Collections.Generic;
using System.Management;

using NetFwTypeLib;
using System.Xml.XPath;
using Entity;

namespace Business.SystemInfo
{
    public class Firewall
    {
        /// <summary>
        /// Returns FirewallBusiness.GetFireWallData's list directly, without copying or filtering.
        /// </summary>
        public static List<Dictionary<string, string>> GetFirewall()
        {
            return FirewallBusiness.GetFireWallData();
        }
    }
}
