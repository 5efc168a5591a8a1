using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class FirewallAlertBusiness : AlertBusiness
    {
        private const String ALERT = "FirewallAlertProblem";
        private const String TRUE = "True";

        protected override List<Entity.Alert> Create()
        {
            // An entry with "Active" equal to "True" must also carry "Enabled", or the lookup
            // throws KeyNotFoundException; comparisons with "True" are case-sensitive.
            List<Dictionary<string, string>> lstFirewall = FirewallBusiness.GetFireWallData();
            // Firewall desligado no perfil de rede ativo
            if (lstFirewall.Exists(f => f.ContainsKey("Active") && f["Active"] == TRUE && f["Enabled"] != TRUE))
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "Firewall";
                a.Title = "FirewallAlert";
                a.Category = "FirewallPerformance";
                a.Module = "firewallScreen";
                a.Menu = "checkup";
                a.Img = "firewallAlert";
                a.TargetPipe = null;
                a.Ignored = false;
                a.Visible = true;
                a.Type = "Critical";
                a.Description = ALERT;
                this.Alerts.Add(a);
            }

            // Null when nothing was added; the base getter then stores an empty list.
            return (this.Alerts.Count == 0 ? null : this.Alerts);
        }
    }
}
