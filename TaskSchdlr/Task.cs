using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using TaskScheduler;

namespace TaskSchdlr
{
    /*Tarefas agendadas do LORRILIA no Agendador de Tarefas do Windows*/
    public static class Task
    {
        public static string PATH_FOLDER = "\\LORRILIA";
        public static string TASK_3_REBOOTS_COUNT = "LORRILIA3RebootsCount";
        public static string TASK_72_HOURS = "LORRILIA72Hours";
        public static string TASK_FIRST_HW_SCAN = "LORRILIAFirstHardwareScan";

        private static string LORRILIA_HARDWARE_SCAN = "LORRILIAHardwareScan";
        private static string TVSU_SOFTWARE_UPDATE = "TVSUSoftwareUpdate";
        private static string LORRILIA_APPLICATION_ID = "LORRILIA.exe";
        private static string LORRILIA_REG_KEY_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\LORRILIA.exe";
        private static string LORRILIA_HW_SCAN_ARGS = "-diag HWScan";
        private static string LORRILIA_UPDATE_STATUS_ARGS = "-updatestatus";
        private static string LORRILIA_REBOOT_COUNT_ARGS = "-rebootcount";
        private static string LORRILIA_CAN_UPDATE_ARGS = "-canupdate";
        private static ScheduleFrequency DEFAULT_FREQUENCY = ScheduleFrequency.Weekly;
        // Intervalo de repetição de cada ScheduleFrequency (None: uma vez só)
        private static string[] INTERVALS = { "", "P1D", "P7D", "P1M", "PT1M" };

        public static Dictionary<string, string> GetTaskInformation(string folder, string name)
        {
            RegisteredTask task = new TaskService().GetTask(folder, name);
            if (task == null)
                return null;

            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("Name", task.Name);
            properties.Add("Folder", task.Folder);
            properties.Add("Enabled", task.Enabled.ToString());
            properties.Add("State", task.State.ToString());
            properties.Add("Program", task.Program);
            properties.Add("Arguments", task.Arguments);
            if (task.Triggers.Count > 0)
            {
                properties.Add("Trigger", task.Triggers[0].Kind);
                properties.Add("StartBoundary", task.Triggers[0].Start.ToString("s"));
                properties.Add("Interval", task.Triggers[0].Interval);
            }
            return properties;
        }

        public static void CreateHWSchedule(ScheduleFrequency frequency, string start)
        {
            RegisterSchedule(LORRILIA_HARDWARE_SCAN, frequency, Convert.ToDateTime(start, CultureInfo.InvariantCulture), GetLORRILIAPath(), LORRILIA_HW_SCAN_ARGS);
        }

        public static void CreateTVSUSchedule(ScheduleFrequency frequency, string start, string path)
        {
            RegisterSchedule(TVSU_SOFTWARE_UPDATE, frequency, Convert.ToDateTime(start, CultureInfo.InvariantCulture), path, string.Empty);
        }

        public static void CreateFirstHWSchedule()
        {
            RegisterSchedule(LORRILIA_HARDWARE_SCAN, DEFAULT_FREQUENCY, DateTime.Now, GetLORRILIAPath(), LORRILIA_HW_SCAN_ARGS);
        }

        public static void CreateFirstTVSUSchedule(string path)
        {
            RegisterSchedule(TVSU_SOFTWARE_UPDATE, DEFAULT_FREQUENCY, DateTime.Now, path, string.Empty);
        }

        /*Tarefa diária que verifica (-canupdate) se já pode criar o agendamento padrão do Hardware Scan*/
        public static void AddTaskToCreateDefaultHardwareScanTask()
        {
            RegisterSchedule(TASK_FIRST_HW_SCAN, ScheduleFrequency.Daily, DateTime.Now, GetLORRILIAPath(), LORRILIA_CAN_UPDATE_ARGS);
        }

        /*Conta as reinicializações: roda a cada boot*/
        public static void CreateRebootTask()
        {
            Register(TASK_3_REBOOTS_COUNT, new Trigger { Kind = "Boot" }, true, GetLORRILIAPath(), LORRILIA_REBOOT_COUNT_ARGS);
        }

        /*Atualiza o status uma vez, 72 horas depois da instalação*/
        public static void Create3DaysTask()
        {
            Register(TASK_72_HOURS, new Trigger { Start = DateTime.Now.AddHours(72) }, true, GetLORRILIAPath(), LORRILIA_UPDATE_STATUS_ARGS);
        }

        public static bool RemoveTask(string name, string folder)
        {
            try
            {
                new TaskService().DeleteTask(folder, name);
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /*Remove as tarefas que atualizam o status antes do primeiro Hardware Scan (reinicializações e 72 horas)*/
        public static void RemoveUpdateStatusTasks()
        {
            RemoveTask(TASK_3_REBOOTS_COUNT, PATH_FOLDER);
            RemoveTask(TASK_72_HOURS, PATH_FOLDER);
        }

        public static bool isTaskRunning(string name, string folder)
        {
            RegisteredTask task = new TaskService().GetTask(folder, name);
            return task != null && task.State == TaskState.Running;
        }

        /*Próxima execução do Hardware Scan: current mais um período da frequência*/
        public static void HWScanReschedule(DateTime current, int frequency)
        {
            ScheduleFrequency hwScanFrequency = (ScheduleFrequency)frequency;
            DateTime next = current;
            switch (hwScanFrequency)
            {
                case ScheduleFrequency.Daily: next = current.AddDays(1); break;
                case ScheduleFrequency.Weekly: next = current.AddDays(7); break;
                case ScheduleFrequency.Monthly: next = current.AddMonths(1); break;
                case ScheduleFrequency.EveryMinute: next = current.AddMinutes(1); break;
            }
            RegisterSchedule(LORRILIA_HARDWARE_SCAN, hwScanFrequency, next, GetLORRILIAPath(), LORRILIA_HW_SCAN_ARGS);
        }

        private static void RegisterSchedule(string name, ScheduleFrequency frequency, DateTime start, string program, string arguments)
        {
            Register(name, new Trigger { Start = start, Interval = INTERVALS[(int)frequency] }, frequency != ScheduleFrequency.None, program, arguments);
        }

        private static void Register(string name, Trigger trigger, bool enabled, string program, string arguments)
        {
            TaskService service = new TaskService();
            if (!service.FolderExists(PATH_FOLDER))
                service.CreateFolder(PATH_FOLDER);

            RegisteredTask task = new RegisteredTask { Name = name, Folder = PATH_FOLDER, Enabled = enabled, Program = program, Arguments = arguments };
            task.Triggers.Add(trigger);
            service.RegisterTask(task);
        }

        /*LORRILIA.exe na pasta de instalação que o registro indica (App Paths)*/
        private static string GetLORRILIAPath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LORRILIA_REG_KEY_PATH))
            {
                return Path.Combine(key == null ? string.Empty : Convert.ToString(key.GetValue("Path")), LORRILIA_APPLICATION_ID);
            }
        }
    }
}
