using System;
using System.Collections.Generic;

namespace Business
{
    public class ConfHistoryBusiness
    {
        /// <summary>
        /// Histórico de configuração do mês: registros de todos os tipos (hardware, serviços, inicialização,
        /// software, pontos de restauração e eventos críticos)
        /// </summary>
        public static List<Dictionary<string, string>> GetConfHistoryData(string month, string year)
        {
            List<Dictionary<string, string>> listHistory = new List<Dictionary<string, string>>();

            // Results keep this order of types, with no sorting across them. Month and year must
            // parse as integers, since ConfHistoryCriticalEvents reads them with Int32.Parse.
            listHistory.AddRange(ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByMonth(month, year));
            listHistory.AddRange(ConfHistoryInitServiceBusiness.GetProgramInitServiceDataByMonth(month, year));
            listHistory.AddRange(ConfHistoryStartupBusiness.GetProgramStartupDataByMonth(month, year));
            listHistory.AddRange(ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByMonth(month, year));
            listHistory.AddRange(ConfHistoryRestorePointBusiness.GetRestorePointDataByMonth(month, year));
            listHistory.AddRange(ConfHistoryCriticalEvents.GetCriticalEventsDataByMonth(month, year));

            return listHistory;
        }//GetConfHistoryData

        /// <summary>
        /// Atualiza a configuração armazenada e o log de mudanças de cada tipo
        /// </summary>
        public static void GetConfHistoryForcedData()
        {
            // Results are discarded. For ConfHistoryCriticalEvents, this is the path that compares
            // with the saved list and rewrites its files.
            ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeData();
            ConfHistoryInitServiceBusiness.GetProgramInitServiceData();
            ConfHistoryStartupBusiness.GetProgramStartupData();
            ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData();
            ConfHistoryRestorePointBusiness.GetRestorePointData();
            ConfHistoryCriticalEvents.GetCriticalEventsData();
        }//GetConfHistoryForcedData
    }
}
