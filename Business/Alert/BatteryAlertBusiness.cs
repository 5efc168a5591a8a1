using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class BatteryAlertBusiness : AlertBusiness
    {
        private const String ALERT = "BatteryAlertProblem";

        protected override List<Entity.Alert> Create()
        {
            // GetAlertsBattery lists only batteries whose Status is not "OK", so one entry is
            // enough; no batteries at all gives no alert.
            List<Dictionary<string, string>> lstBatteryProblem = BatteryBusiness.GetAlertsBattery();
            // Alguma bateria que não está funcionando
            if (lstBatteryProblem.Count > 0)
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "Battery";
                a.Title = "BatteryAlert";
                a.Category = "BatteryPerformance";
                a.Module = "batteryScreen";
                a.Menu = "system";
                a.Img = "batteryAlert";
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
