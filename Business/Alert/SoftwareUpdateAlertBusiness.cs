using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class SoftwareUpdateAlertBusiness : AlertBusiness
    {
        private const String ALERT = "SoftwareUpdateAlertProblem";
        private const String TRUE = "True";

        protected override List<Entity.Alert> Create()
        {
            // The dictionary must carry "AutomaticUpdates", or the lookup throws
            // KeyNotFoundException. Any value other than exactly "True" raises the alert.
            Dictionary<string, string> windowsUpdate = SoftwareUpdateBusiness.GetWindowsUpdateInformation();
            // O Windows Update não instala as atualizações automaticamente
            if (windowsUpdate["AutomaticUpdates"] != TRUE)
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "SoftwareUpdate";
                a.Title = "SoftwareUpdateAlert";
                a.Category = "SoftwareUpdatePerformance";
                a.Module = "latestUpdatesScreen";
                a.Menu = "checkup";
                a.Img = "softwareUpdateAlert";
                a.TargetPipe = null;
                a.Ignored = false;
                a.Visible = true;
                a.Type = "NonCritical";
                a.Description = ALERT;
                this.Alerts.Add(a);
            }

            // Null when nothing was added; the base getter then stores an empty list.
            return (this.Alerts.Count == 0 ? null : this.Alerts);
        }
    }
}
