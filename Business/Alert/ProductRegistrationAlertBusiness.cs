using System;
using System.Collections.Generic;
using Entity;

namespace Business.Alert
{
    public sealed class ProductRegistrationAlertBusiness : AlertBusiness
    {
        private const String ALERT = "ProductRegistrationAlertProblem";
        private const String TRUE = "True";

        protected override List<Entity.Alert> Create()
        {
            // Every entry must carry "Registered", or the lookup throws KeyNotFoundException. Any
            // value other than "True" raises the alert; an empty list raises none.
            List<Dictionary<string, string>> lstRegistration = ProductRegistrationBusiness.GetProductRegistrationData();
            // Produto não registrado
            if (lstRegistration.Exists(r => r["Registered"] != TRUE))
            {
                Entity.Alert a = new Entity.Alert();
                a.Id = "ProductRegistration";
                a.Title = "ProductRegistrationAlert";
                a.Category = "ProductRegistrationPerformance";
                a.Module = "productRegistrationScreen";
                a.Menu = "checkup";
                a.Img = "productRegistrationAlert";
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
