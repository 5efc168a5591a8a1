using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class DeviceManagerAlertBusiness : AlertBusiness
    {
        private const String ALERT = "DeviceManagerAlertProblem";

        protected override List<Entity.Alert> Create()
        {
            List<Dictionary<string, string>> lstDeviceProblem = ManagerDeviceBusiness.GetDeviceManager();
            // One summary alert stands for any number of device problems; an empty problem list
            // adds no alert.
            if (lstDeviceProblem.Count > 0)
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "DeviceManager";
                a.Title = "DeviceManagerAlert";
                a.Category = "DeviceManager";
                a.Module = "deviceManagerScreen";
                a.Menu = "checkup";
                a.Img = "deviceManagerAlert";
                a.TargetPipe = null;
                a.Ignored = false;
                a.Visible = true;
                a.Type = "NonCritical";
                a.Description = ALERT;
                this.Alerts.Add(a);
            }

            // Callers get null rather than an empty list when Alerts holds nothing.
            return (this.Alerts.Count == 0 ? null : this.Alerts);
        }
    }
}
