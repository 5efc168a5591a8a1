using System.Collections.Generic;

namespace Business.Alert
{
    /*Base dos alertas: Create() preenche this.Alerts na primeira leitura de Alerts (null quando não há alerta)*/
    public abstract class AlertBusiness
    {
        private List<Entity.Alert> alerts = new List<Entity.Alert>();
        private bool created;

        protected abstract List<Entity.Alert> Create();

        public List<Entity.Alert> Alerts
        {
            get
            {
                if (!created)
                {
                    // Set before calling Create(): subclasses read this.Alerts inside Create(),
                    // which then returns the field instead of calling Create() again.
                    created = true;
                    alerts = Create() ?? new List<Entity.Alert>();
                }
                return alerts;
            }
        }
    }
}
