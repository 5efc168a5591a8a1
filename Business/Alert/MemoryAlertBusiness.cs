using Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Alert
{
    public sealed class MemoryAlertBusiness: AlertBusiness
    {
        const string ALERT_5X = "AlertMemory5x";
        const string ALERT_INTERVAL = "AlertMemoryInterval";

        protected override List<Entity.Alert> Create()
        {
            Entity.Alert al = null;
            List<Dictionary<string, string>> eventsAlert;
            DateTime datePrev = DateTime.Now;
            TimeSpan dt;
            int maxSeq = 0;
            int seq = 0;

            eventsAlert = MemoryPerformanceBusiness.GetEventAlertsMemory();
            foreach (Dictionary<string, string> ev in eventsAlert)
            {
                // Two consecutive events stay in one run when their gap is at most twice
                // SampleIntervalAlert. With 60 s, a 90 s gap continues the run and a 210 s gap
                // starts a new one.
                datePrev = datePrev.AddSeconds(MemoryPerformanceBusiness.SampleIntervalAlert);
                // ElementAt(3) is the fourth entry in insertion order, which must hold the event
                // time in a form Convert.ToDateTime accepts.
                dt = Convert.ToDateTime(ev.ElementAt(3).Value) - datePrev;
                if (dt.TotalSeconds <= MemoryPerformanceBusiness.SampleIntervalAlert)
                {
                    seq += 1;
                }
                else
                {
                    if (seq > maxSeq)
                    {
                        maxSeq = seq;
                    }
                    seq = 1;
                }
                datePrev = Convert.ToDateTime(ev.ElementAt(3).Value);
            }
            if (seq > maxSeq)
            {
                maxSeq = seq;
            }


            // Five events in all, or one run of 12, raise the alert; when both hold, Description
            // becomes "AlertMemory5x,AlertMemoryInterval".
            if (eventsAlert.Count >= 5 || maxSeq >= 12)
            {
                al = new Entity.Alert();
                al.Id = "MemoryPerfomance";
                al.Title = "AlertMemoryTitle";
                al.Description = "";
                al.Category = "MemoryPerformance";
                al.Type = "NonCritical";
                al.Module = "memoryScreen";
                al.Menu = "system";
                al.Img = "memoryAlert";
                al.TargetPipe = null;
                al.Ignored = false;
                al.Visible = true;

                if (eventsAlert.Count >= 5)
                {
                    al.Description = ALERT_5X;
                }

                if (maxSeq >= 12)
                {
                    if (al.Description != "")
                        al.Description += ",";
                    al.Description += ALERT_INTERVAL;
                }

                this.Alerts.Add(al);
                return this.Alerts;
            }

            return null;
        }
        
    }
}
