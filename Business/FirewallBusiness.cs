using System;
using System.Collections.Generic;
using NetFwTypeLib;

namespace Business
{
    /*Estado do Firewall do Windows por perfil (domínio, particular, público) pela API do firewall (NetFwTypeLib)*/
    public static class FirewallBusiness
    {
        /// <summary>
        /// Returns three rows, one per firewall profile, each ending with the DIV marker. On
        /// failure the list holds the rows built so far plus one ERRO row.
        /// </summary>
        public static List<Dictionary<string, string>> GetFireWallData()
        {
            List<Dictionary<string, string>> lstFirewall = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                INetFwPolicy2 firewallPolicy = new NetFwPolicy2Class();
                int currentProfiles = firewallPolicy.CurrentProfileTypes;

                NET_FW_PROFILE_TYPE2_[] profiles = { NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC };
                // Must stay in the same order as profiles, because index i pairs each profile with
                // its name.
                string[] names = { "Domain", "Private", "Public" };
                for (int i = 0; i < profiles.Length; i++)
                {
                    properties = new Dictionary<string, string>();
                    properties["Name"] = "Windows Firewall";
                    properties["Profile"] = names[i];
                    properties["Enabled"] = firewallPolicy.get_FirewallEnabled(profiles[i]).ToString();
                    // CurrentProfileTypes is a bit mask, and several profiles can be active at
                    // once. A profile counts as active when its own bit is set.
                    properties["Active"] = ((currentProfiles & (int)profiles[i]) != 0).ToString();
                    properties["DIV"] = "DIV";
                    lstFirewall.Add(properties);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop, so profiles after the failing one get no row.
                properties = new Dictionary<string, string>();
                properties.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                lstFirewall.Add(properties);
            }

            return lstFirewall;
        }
    }
}
