using System;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;

namespace EventViewer
{
    public class EventQuery
    {
        public static EventLogReader getEvent(String pathEvent, String queryString)
        {
            try
            {
                if (queryString == null ||queryString == "")
                {
                    queryString = "*";
                }
                var query = new EventLogQuery(pathEvent, PathType.LogName, queryString);
                var logReader = new EventLogReader(query);
                return logReader;
            }
            catch (EventLogException ex)
            {
                throw ex;
            }
        }

        public static string AddEvent (string sSource, string sLog, string sEvent)
        {
            try
            {
                if (!System.Diagnostics.EventLog.SourceExists(sSource))
                    System.Diagnostics.EventLog.CreateEventSource(sSource, sLog);
                System.Diagnostics.EventLog.WriteEntry(sSource, sEvent);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

    }
}
