using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class RecoveryMediaAlertBusiness : AlertBusiness
    {
        private const String ALERT = "RecoveryMediaAlertProblem";
        private const String TRUE = "True";

        protected override List<Entity.Alert> Create()
        {
            // Every entry must carry "Installed", or the lookup throws KeyNotFoundException. Any
            // value other than exactly "True" raises the alert; an empty list raises none.
            List<Dictionary<string, string>> lstRecoveryMedia = RecoveryMediaBusiness.getRecoveryMediaPath();
            // Sem o programa de mídia de recuperação
            if (lstRecoveryMedia.Exists(r => r["Installed"] != TRUE))
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "RecoveryMedia";
                a.Title = "RecoveryMediaAlert";
                a.Category = "RecoveryMediaPerformance";
                a.Module = "recoveryMediaScreen";
                a.Menu = "checkup";
                a.Img = "recoveryMediaAlert";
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
