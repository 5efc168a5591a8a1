using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class WarrantyAlertBusiness : AlertBusiness
    {
        private const String ALERT = "WarrantyAlertProblem";
        private const String TRUE = "True";

        protected override List<Entity.Alert> Create()
        {
            // An empty "Warranty" means the end date is unknown and raises no alert. Both keys
            // must exist in every entry, and only exactly "True" counts as valid.
            List<Dictionary<string, string>> lstWarranty = WarrantyBusiness.GetWarrantyData();
            // Garantia vencida (a data final é conhecida e já passou)
            if (lstWarranty.Exists(w => w["Warranty"] != String.Empty && w["ValidWarranty"] != TRUE))
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "Warranty";
                a.Title = "WarrantyAlert";
                a.Category = "WarrantyPerformance";
                a.Module = "warrantyScreen";
                a.Menu = "checkup";
                a.Img = "warrantyAlert";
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
