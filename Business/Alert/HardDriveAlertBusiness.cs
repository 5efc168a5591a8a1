using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class HardDriveAlertBusiness : AlertBusiness
    {
        private const String ALERT = "HardDriveAlertProblem";
        private const decimal MIN_FREE_SPACE = 0.1m; // parte mínima de espaço livre de um disco local
        private const String LOCAL_DISK = "3";

        protected override List<Entity.Alert> Create()
        {
            // Example: Size 500 GB with 40 GB free is under 50 GB, so the alert is raised. Entries
            // of Size 0 are skipped, and every entry needs DriveType, Size and FreeSpace.
            List<Dictionary<string, string>> lstDisks = HardDriveBusiness.GetLogicalDisks();
            // Algum disco local com menos espaço livre que MIN_FREE_SPACE do seu tamanho
            if (lstDisks.Exists(d => d["DriveType"] == LOCAL_DISK && Util.GetValueDecimal(d["Size"]) > 0 && Util.GetValueDecimal(d["FreeSpace"]) < Util.GetValueDecimal(d["Size"]) * MIN_FREE_SPACE))
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "HardDrive";
                a.Title = "HardDriveAlert";
                a.Category = "HDFreeSpace";
                a.Module = "hardDriveScreen";
                a.Menu = "system";
                a.Img = "hardDriveAlert";
                a.TargetPipe = null;
                a.Ignored = false;
                a.Visible = true;
                a.Type = "NonCritical";
                a.Description = ALERT;
                this.Alerts.Add(a);
            }

            return (this.Alerts.Count == 0 ? null : this.Alerts);
        }
    }
}
