using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class VirusProtectionAlertBusiness : AlertBusiness
    {
        private const String ALERT = "VirusProtectionAlertProblem";
        private const String TRUE = "True";

        protected override List<Entity.Alert> Create()
        {
            // GetAntivirusesData never returns an empty list. With no product, it returns one
            // entry with Enabled "False", which raises the alert. One enabled, up-to-date product
            // is enough to suppress it.
            List<Dictionary<string, string>> lstAntivirus = AntiVirusBusiness.GetAntivirusesData();
            // Nenhum antivírus ligado e com as definições em dia
            if (!lstAntivirus.Exists(v => v.ContainsKey("Enabled") && v["Enabled"] == TRUE && v["UpToDate"] == TRUE))
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "VirusProtection";
                a.Title = "VirusProtectionAlert";
                a.Category = "VirusProtectionPerformance";
                a.Module = "virusScreen";
                a.Menu = "checkup";
                a.Img = "virusProtectionAlert";
                a.TargetPipe = null;
                a.Ignored = false;
                a.Visible = true;
                a.Type = "Critical";
                a.Description = ALERT;
                this.Alerts.Add(a);
            }

            return (this.Alerts.Count == 0 ? null : this.Alerts);
        }
    }
}
