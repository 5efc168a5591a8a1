extern alias UtilLib;
using System;
using System.IO;
using Microsoft.Win32;
using RenvoVel;
using TaskSchdlr;
using Xunit;

namespace LORRILIA.Tests
{
    // as tarefas agendadas, por WMIController e pelas suas chamadas a TaskSchdlr.Task.
    public class TaskSchedulerTests
    {
        private const string HW_SCAN = "LORRILIAHardwareScan";
        private const string LORRILIA_DIR = "/opt/lorrilia";

        // O LORRILIA instalado em /opt/lorrilia (App Paths\LORRILIA.exe, valor Path), num STUB_HOST_DIR novo.
        private static string Install()
        {
            var reg = Host.Registry;
            // The Path value is only the folder. Every LORRILIA task runs LORRILIA.exe inside it.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LORRILIA.exe"))
                key.SetValue("Path", LORRILIA_DIR);
            return Host.Fresh();
        }

        [Fact]
        public void HWScheduleCreateCheckAndRemove()
        {
            Install();
            // With no task created yet, Result is "0".
            Assert.Equal("0", Assert.Single(WMIController.CheckHWScheduleEnabled())["Result"]);
            WMIController.CreateHWSchedule("2", "12/11/2026 07:00:00");   // Weekly
            Assert.Equal("1", Assert.Single(WMIController.CheckHWScheduleEnabled())["Result"]);
            var info = TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, HW_SCAN);
            // The date text is read month first, so "12/11/2026" is 11 December 2026.
            Assert.Equal("2026-12-11T07:00:00", info["StartBoundary"]);
            // Weekly gives an interval of P7D.
            Assert.Equal("P7D", info["Interval"]);
            Assert.Equal(Path.Combine(LORRILIA_DIR, "LORRILIA.exe"), info["Program"]);
            Assert.Equal("-diag HWScan", info["Arguments"]);

            // None: a tarefa fica, desabilitada; fora do enum, erro
            WMIController.CreateHWSchedule("0", "12/11/2026 07:00:00");
            // Frequency "0" disables the task but keeps it.
            Assert.Equal("False", TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, HW_SCAN)["Enabled"]);
            Assert.Equal("0", Assert.Single(WMIController.CheckHWScheduleEnabled())["Result"]);
            // "7" is not a ScheduleFrequency value, so a plain Exception with this message is
            // thrown.
            Assert.Equal("Enum Out of Range", Assert.Throws<Exception>(() => WMIController.CreateHWSchedule("7", "12/11/2026 07:00:00")).Message);
            // Por reflexão (Lib.InvokeMethod, como o serviço chama), a frequência em texto vira o enum
            UtilLib::Util.Lib.InvokeMethod("TaskSchdlr", "Task", "CreateHWSchedule", new object[] { "Daily", "12/11/2026 07:00:00" });
            // Daily gives P1D.
            Assert.Equal("P1D", TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, HW_SCAN)["Interval"]);

            // Removing an existing task returns "True". Removing it again returns "False" instead
            // of throwing.
            Assert.Equal("True", Assert.Single(WMIController.RemoveHardwareScanTask())["RemoveTask"]);
            Assert.Null(TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, HW_SCAN));
            Assert.Equal("False", Assert.Single(WMIController.RemoveHardwareScanTask())["RemoveTask"]);
        }

        [Fact]
        public void InitializeTasksAndRemoveUpdateStatusTasks()
        {
            Install();
            // All four tasks run the same program with different arguments, and all start enabled.
            TaskSchdlr.Task.AddTaskToCreateDefaultHardwareScanTask();
            TaskSchdlr.Task.CreateRebootTask();
            TaskSchdlr.Task.Create3DaysTask();
            TaskSchdlr.Task.CreateFirstHWSchedule();

            var program = Path.Combine(LORRILIA_DIR, "LORRILIA.exe");
            var expected = new[]
            {
                new[] { TaskSchdlr.Task.TASK_FIRST_HW_SCAN, "-canupdate" },
                new[] { TaskSchdlr.Task.TASK_3_REBOOTS_COUNT, "-rebootcount" },
                new[] { TaskSchdlr.Task.TASK_72_HOURS, "-updatestatus" },
                new[] { HW_SCAN, "-diag HWScan" },
            };
            foreach (var task in expected)
            {
                var info = TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, task[0]);
                Assert.Equal(program, info["Program"]);
                Assert.Equal(task[1], info["Arguments"]);
                Assert.Equal("True", info["Enabled"]);
            }
            // The reboot count task has a Boot trigger, not a time trigger.
            Assert.Equal("Boot", TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, TaskSchdlr.Task.TASK_3_REBOOTS_COUNT)["Trigger"]);

            // Only the two update-status tasks go. Both hardware scan tasks stay.
            TaskSchdlr.Task.RemoveUpdateStatusTasks();
            Assert.Null(TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, TaskSchdlr.Task.TASK_3_REBOOTS_COUNT));
            Assert.Null(TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, TaskSchdlr.Task.TASK_72_HOURS));
            Assert.NotNull(TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, TaskSchdlr.Task.TASK_FIRST_HW_SCAN));
            Assert.NotNull(TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, HW_SCAN));
        }

        [Fact]
        public void TVSUScheduleRunsTheGivenPath()
        {
            Install();
            // The TVSU task runs the path passed in, not LORRILIA.exe. Monthly gives P1M.
            TaskSchdlr.Task.CreateTVSUSchedule(ScheduleFrequency.Monthly, "12/11/2026 07:00:00", "/opt/tvsu/tvsu.exe");
            var info = TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, "TVSUSoftwareUpdate");
            Assert.Equal("/opt/tvsu/tvsu.exe", info["Program"]);
            Assert.Equal("P1M", info["Interval"]);

            // The same task name is rewritten with the new path and left enabled.
            TaskSchdlr.Task.CreateFirstTVSUSchedule("/opt/tvsu2/tvsu.exe");
            info = TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, "TVSUSoftwareUpdate");
            Assert.Equal("/opt/tvsu2/tvsu.exe", info["Program"]);
            Assert.Equal("True", info["Enabled"]);
        }

        [Fact]
        public void HWScanRescheduleMovesNextRun()
        {
            Install();
            TaskSchdlr.Task.CreateHWSchedule(ScheduleFrequency.Daily, "12/11/2026 07:00:00");
            // Monthly from 2026-12-11 07:00 moves the start one month, across the year, to
            // 2027-01-11 07:00, and changes the interval to P1M.
            TaskSchdlr.Task.HWScanReschedule(new DateTime(2026, 12, 11, 7, 0, 0), (int)ScheduleFrequency.Monthly);
            var info = TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, HW_SCAN);
            Assert.Equal("2027-01-11T07:00:00", info["StartBoundary"]);
            Assert.Equal("P1M", info["Interval"]);
        }

        [Fact]
        public void IsTaskRunningOnlyWhenStateIsRunning()
        {
            var dir = Install();
            TaskSchdlr.Task.CreateRebootTask();
            // A newly created task is in state Ready, which does not count as running.
            Assert.False(TaskSchdlr.Task.isTaskRunning(TaskSchdlr.Task.TASK_3_REBOOTS_COUNT, TaskSchdlr.Task.PATH_FOLDER));

            // O Windows mostra Running enquanto o programa da tarefa roda
            var file = Path.Combine(dir, "tasks", "LORRILIA", TaskSchdlr.Task.TASK_3_REBOOTS_COUNT + ".xml");
            // Changing the state in the task file is enough to make it count as running. The
            // hardware scan task was never created here, and the check on it returns False.
            File.WriteAllText(file, File.ReadAllText(file).Replace("State=\"Ready\"", "State=\"Running\""));
            Assert.True(TaskSchdlr.Task.isTaskRunning(TaskSchdlr.Task.TASK_3_REBOOTS_COUNT, TaskSchdlr.Task.PATH_FOLDER));
            Assert.False(TaskSchdlr.Task.isTaskRunning(HW_SCAN, TaskSchdlr.Task.PATH_FOLDER));
        }
    }
}
