using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;

namespace Evritra.TELREVEX.CustomerFeedback.Manager
{
    public static class CustomerFeedbackManager
    {
        private const string EVENT_LOG = "Evritra-Customer Feedback";
        /// <summary>
        /// 20971520 = 20 × 1024 × 1024, a 20 MB cap on the log.
        /// </summary>
        private const long EVENT_LOG_SIZE = 20971520L;

        public static string MachineId
        {
            get
            {
                return Settings.MachineId;
            }
        }

        public static string UserId
        {
            get
            {
                return Settings.UserId;
            }
        }
        /// <summary>
        /// When the log is not installed, this returns without checking its arguments, so null
        /// input is silently ignored.
        /// </summary>
        public static void LogEvent(string consumerName, Dictionary<string, string> eventData)
        {
            if (EventLog.Exists(EVENT_LOG))
            {
                if (string.IsNullOrEmpty(consumerName))
                {
                    throw new ArgumentNullException("consumerName", "Value cannot be null or an empty string");
                }

                if (eventData == null)
                {
                    throw new ArgumentNullException("eventData");
                }

                byte[] data = CompressedString.Compress(XmlString.FromDictionary(eventData));

                if (data != null)
                {
                    // The entry message holds the consumer name. UploadEvents uses that name to
                    // pick the assembly that uploads the entry's data.
                    EventLog.WriteEntry(EVENT_LOG, consumerName, EventLogEntryType.Information, 0, 0, data);
                }
            }
        }

        public static void Install()
        {
            // The source has the same name as the log. Any existing registration of the source is
            // removed first so that CreateEventSource can register it to this log.
            if (!EventLog.Exists(EVENT_LOG))
            {
                if (EventLog.SourceExists(EVENT_LOG))
                {
                    EventLog.DeleteEventSource(EVENT_LOG);
                }

                EventLog.CreateEventSource(EVENT_LOG, EVENT_LOG);

                using (EventLogConfiguration config = new EventLogConfiguration(EVENT_LOG))
                {
                    // Circular mode overwrites the oldest entries once the size cap is reached.
                    config.LogMode = EventLogMode.Circular;
                    config.MaximumSizeInBytes = EVENT_LOG_SIZE;
                    config.SaveChanges();
                }
            }

            // The machine id is created only when none is stored, so it stays the same across
            // repeated installs.
            if (string.IsNullOrEmpty(Settings.MachineId))
            {
                Settings.MachineId = Guid.NewGuid().ToString("N");
            }
        }

        public static void Uninstall()
        {
        }

        /// <summary>
        /// Uploads entries newer than the saved LastPostDate and saves progress after each entry,
        /// so a later run resumes where this one stopped.
        /// </summary>
        public static void UploadEvents()
        {
            DateTime lastPostDate = Settings.LastPostDate;
            Consumers consumers = new Consumers();

            using (EventLog log = new EventLog(EVENT_LOG))
            {
                if (log.Entries != null)
                {
                    foreach (EventLogEntry entry in log.Entries)
                    {
                        // The comparison is strict, so an entry with the same timestamp as the
                        // saved date is treated as already posted.
                        if (entry.TimeGenerated > lastPostDate)
                        {
                            try
                            {
                                string text = CompressedString.Decompress(entry.Data);

                                if (!string.IsNullOrEmpty(text))
                                {
                                    // One Consumers instance per run, so each assembly is loaded
                                    // at most once per call. When no consumer can be loaded, the
                                    // entry is skipped but still marked as posted.
                                    ICustomerFeedbackConsumer consumer = consumers[entry.Message];

                                    if (consumer != null)
                                    {
                                        consumer.Upload(XmlString.ToDictionary(text));
                                    }
                                }
                            }
                            catch (System.Net.WebException e)
                            {
                                Log.writeException("Exception uploading event record.", Log.methodName(), e );
                                // Stops without advancing the saved date, so this entry is retried
                                // on the next run.
                                break;
                            }
                            catch (Exception e)
                            {
                                string message = string.Format(
                                    CultureInfo.InvariantCulture, 
                                    "Exception occcurred while processing event log record with timestamp {0}.  Record will be skipped.",
                                    entry.TimeGenerated.ToString( "o", CultureInfo.InvariantCulture ) );

                                Log.writeException( message, Log.methodName(), e );
                            }

                            try
                            {
                                // This is also reached after a non-network failure, so a bad entry
                                // is never retried. If the date cannot be saved, the run stops
                                // rather than upload more entries with no recorded progress.
                                Settings.LastPostDate = entry.TimeGenerated;
                            }
                            catch( Exception e )
                            {
                                Log.writeException( "Exception recording timestamp of last event record processed.", Log.methodName(), e );
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
