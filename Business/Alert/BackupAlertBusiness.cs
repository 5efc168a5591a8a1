using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class BackupAlertBusiness : AlertBusiness
    {
        private const String ALERT = "BackupAlertProblem";
        private const String TRUE = "True";

        protected override List<Entity.Alert> Create()
        {
            // GetBackupData returns Windows Backup, which has only "Configured", and RnR, which
            // has only "Installed"; hence the ContainsKey checks.
            List<Dictionary<string, string>> lstBackup = BackupBusiness.GetBackupData();
            // Nenhum backup: o Backup do Windows não está configurado e o Rescue and Recovery não está instalado
            if (!lstBackup.Exists(b => (b.ContainsKey("Configured") && b["Configured"] == TRUE) || (b.ContainsKey("Installed") && b["Installed"] == TRUE)))
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "Backup";
                a.Title = "BackupAlert";
                a.Category = "BackupPerformance";
                a.Module = "backupScreen";
                a.Menu = "checkup";
                a.Img = "backupAlert";
                a.TargetPipe = null;
                a.Ignored = false;
                a.Visible = true;
                a.Type = "NonCritical";
                a.Description = ALERT;
                this.Alerts.Add(a);
            }

            // Null when nothing was added; the base getter then stores a new empty list.
            return (this.Alerts.Count == 0 ? null : this.Alerts);
        }
    }
}
