using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class HardwareScanAlertBusiness : AlertBusiness
    {
        private const String ALERT = "HardwareScanAlertProblem";
        private const String TRUE = "True";
        private const String LORRILIA_HARDWARE_SCAN = "LORRILIAHardwareScan";

        protected override List<Entity.Alert> Create()
        {
            // A null result, a missing "Enabled" key and any value other than exactly "True" all
            // count as no schedule and raise the alert.
            Dictionary<string, string> propertiesTask = TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, LORRILIA_HARDWARE_SCAN);
            // Sem agendamento do hardware scan (a tarefa não existe ou está desabilitada), como WMIController.CheckHWScheduleEnabled lê
            if (propertiesTask == null || !propertiesTask.ContainsKey("Enabled") || propertiesTask["Enabled"] != TRUE)
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "HardwareScan";
                a.Title = "HardwareScanAlert";
                a.Category = "DiagnosticPerformance";
                a.Module = "hardwareCheckScreen";
                a.Menu = "checkup";
                a.Img = "hardwareScanAlert";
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
