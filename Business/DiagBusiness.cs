using System;
using System.Collections.Generic;
using System.IO;
using WindowsRegistry;
using System.Diagnostics;
using Util;

namespace Business
{
    /// <summary>
    /// Wraps the diagnostic CLI and parses its ":::"-separated text output. cliProcess is static,
    /// so every instance shares and replaces the same running diagnostic.
    /// </summary>
    public class DiagBusiness
    {

        #region Parameter
        private static string PARAMETER_LORRILIA_PROTOCOL_FORMAT = "--LORRILIA";
        private static string PARAMETER_LIST_ALL_MODULES = "-A";
        private static string PARAMETER_LIST_ALL_TESTS = "-L";
        private static string PARAMETER_LIST_ALL_DEVICES = "-D";
        private static string PARAMETER_CANCEL_DIAG = "a \n";
        #endregion

        #region Output

        private static string TOKEN_DISPLAY_NAME = "DISPLAY_NAME";

        #endregion

        #region Hardware Scan

        private static string LORRILIA_APPLICATION_ID = "LORRILIA.exe";
        private static string LORRILIA_HW_SCAN_ARGS = "-diag HWScan";
        private static string LORRILIA_UPDATE_STATUS_ARGS = "-updatestatus";
        private static string LORRILIA_REBOOT_COUNT_ARGS = "-rebootcount";
        private static string LORRILIA_CAN_UPDATE_ARGS = "-canupdate";
        private static string LORRILIA_DIAG_PREFIX = "-diag";
        private static string LORRILIA_CULTURE_PREFIX = "-l";

        #endregion

        #region Regkey

        private static string LORRILIA_REG_KEY_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\LORRILIA.exe";

        #endregion

        #region Events

        private static Process cliProcess;
        private bool blocked = false;

        #endregion

        /// <summary>
        /// Runs the CLI once for the module list and once more per module, so N modules cost N + 1
        /// process runs. Only modules that report at least one device are returned.
        /// </summary>
        public List<Entity.DiagnosticModule> GetModules()
        {
            List<Entity.DiagnosticModule> modules = new List<Entity.DiagnosticModule>();
            var outData = Util.RunApplicationAndGetOutput(GetCLIPath(), PARAMETER_LORRILIA_PROTOCOL_FORMAT + " " + PARAMETER_LIST_ALL_MODULES);
            string[] separatingStrings = { "\r\n" };
            string[] arrLines = outData.Split(separatingStrings, System.StringSplitOptions.None);
            foreach (string line in arrLines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    // Every nonempty line must contain ":::", or param[1] throws. The token is the
                    // second field and anything after it is ignored.
                    separatingStrings = new string[] { ":::" };
                    String[] param = line.Split(separatingStrings, StringSplitOptions.None);
                    Entity.DiagnosticModule module = new Entity.DiagnosticModule();
                    module.Token = param[1];
                    modules.Add(module);
                }
            }

            List<Entity.DiagnosticModule> modulesWithDevices = new List<Entity.DiagnosticModule>();
            foreach (Entity.DiagnosticModule module in modules)
            {
                List<Entity.DiagnosticDevice> devices = GetDevices(module.Token);
                if (devices != null && devices.Count > 0)
                {
                    modulesWithDevices.Add(module);
                }
            }

            return modulesWithDevices;
        }

        /// <summary>
        /// Each device block starts with "ID:::". The first line of a block is the device id, and a
        /// later line containing DISPLAY_NAME (any case) gives the name after ":::". For example,
        /// "ID:::3\r\nDISPLAY_NAME:::Disk 0\r\n" gives Id "3" and DisplayName "Disk 0".
        /// </summary>
        public List<Entity.DiagnosticDevice> GetDevices(string moduleToken)
        {
            List<Entity.DiagnosticDevice> devices = new List<Entity.DiagnosticDevice>();
            var outData = Util.RunApplicationAndGetOutput(GetCLIPath(), PARAMETER_LORRILIA_PROTOCOL_FORMAT + " -M" + moduleToken + " " + PARAMETER_LIST_ALL_DEVICES);
            string[] separatingStrings = { "ID:::" };
            string[] arrLines = outData.Split(separatingStrings, System.StringSplitOptions.None);
            foreach (string line in arrLines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    Entity.DiagnosticDevice device = new Entity.DiagnosticDevice();
                    // Every device carries the module token it was listed under, not a token of
                    // its own.
                    device.Token = moduleToken;


                    separatingStrings = new string[] { "\r\n" };
                    string[] deviceLines = line.Split(separatingStrings, StringSplitOptions.RemoveEmptyEntries);
                    if (deviceLines != null && deviceLines.Length > 0)
                    {
                        device.Id = deviceLines[0];
                        foreach(string lin in deviceLines)
                        {
                            // Only the first DISPLAY_NAME line counts. A block without one leaves
                            // DisplayName unset.
                            if (lin.ToUpper().Contains(TOKEN_DISPLAY_NAME))
                            {
                                separatingStrings = new string[] { ":::" };
                                String[] param = lin.Split(separatingStrings, StringSplitOptions.RemoveEmptyEntries);
                                device.DisplayName = param[1];

                                break;
                            }
                        }
                    }

                    devices.Add(device);
                }
            }

            return devices;
        }

        public List<Entity.DiagnosticTest> GetTests(string moduleToken)
        {
            List<Entity.DiagnosticTest> tests = new List<Entity.DiagnosticTest>();
            // Each line is read as "name:::id". A nonempty line without ":::" makes param[1]
            // throw.
            var outData = Util.RunApplicationAndGetOutput(GetCLIPath(), PARAMETER_LORRILIA_PROTOCOL_FORMAT + " -M" + moduleToken + " " + PARAMETER_LIST_ALL_TESTS);
            string[] separatingStrings = { "\r\n" };
            string[] arrLines = outData.Split(separatingStrings, System.StringSplitOptions.None);
            foreach (string line in arrLines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    separatingStrings = new string[] { ":::" };
                    String[] param = line.Split(separatingStrings, StringSplitOptions.None);
                    Entity.DiagnosticTest test = new Entity.DiagnosticTest();
                    test.Name = param[0];
                    test.Id = param[1];
                    test.Token = moduleToken;
                    tests.Add(test);
                }
            }

            return tests;
        }

        /// <summary>
        /// GetModules also queries devices, so only tests of modules with devices are listed.
        /// </summary>
        public List<Entity.DiagnosticTest> GetAllTests()
        {
            List<Entity.DiagnosticModule> list = GetModules();
            List<Entity.DiagnosticTest> lstDiagnosticTest = new List<Entity.DiagnosticTest>();
            foreach (Entity.DiagnosticModule module in list)
            {
                lstDiagnosticTest.AddRange(GetTests(module.Token));
            }
            return lstDiagnosticTest;
        }


        public List<Entity.DiagnosticDevice> GetAllDevices()
        {
            List<Entity.DiagnosticModule> list = GetModules();
            List<Entity.DiagnosticDevice> lstDiagnosticDevice = new List<Entity.DiagnosticDevice>();
            foreach (Entity.DiagnosticModule module in list)
            {
                // The "Memory" module is skipped here, matched case-insensitively.
                if (String.Compare(module.Token, "Memory", true) != 0)
                {
                    lstDiagnosticDevice.AddRange(GetDevices(module.Token));
                }
            }
            return lstDiagnosticDevice;
        }

        /// <summary>
        /// Blocks until the CLI exits. Output lines are delivered through
        /// cliProcess_OutputDataReceived while it runs.
        /// </summary>
        public void RunDiag(string parameters)
        {
            var cliPath = GetCLIPath();
            ProcessStartInfo procStartInfo = new ProcessStartInfo();
            procStartInfo.FileName = cliPath;
            procStartInfo.Arguments = PARAMETER_LORRILIA_PROTOCOL_FORMAT + " " + parameters;

            // Disposes the previous run's process before the shared field is replaced.
            cliProcess?.Dispose();
            cliProcess = new Process();
            cliProcess.StartInfo = procStartInfo;
            cliProcess.StartInfo.UseShellExecute = false;
            cliProcess.StartInfo.RedirectStandardOutput = true;
            cliProcess.StartInfo.RedirectStandardInput = true;
            cliProcess.StartInfo.RedirectStandardError = true;
            // Required for the Exited event that StopDiag subscribes to.
            cliProcess.EnableRaisingEvents = true;
            cliProcess.OutputDataReceived += new DataReceivedEventHandler(cliProcess_OutputDataReceived);
            cliProcess.Start();
            cliProcess.BeginOutputReadLine();
            // No ErrorDataReceived handler is attached. Reading stderr asynchronously still drains
            // that pipe, so the CLI cannot block on a full buffer, but those lines are dropped.
            cliProcess.BeginErrorReadLine();
            cliProcess.WaitForExit();

        }

        protected void cliProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            do { } while (blocked);
            blocked = true;

            // e.Data is null when the output stream closes, and that null is passed on to all
            // three sinks.
            Logger.getInstance().warn(e.Data);

            OutputProxy proxy = new OutputProxy();
            proxy.WriteLine(e.Data);

            System.Console.WriteLine(e.Data);
            blocked = false;
        }

        /// <summary>
        /// Writes the cancel command to the CLI's standard input. This only works while RunDiag has
        /// a live process with redirected input.
        /// </summary>
        public void StopDiag()
        {
            if (cliProcess != null && cliProcess.StandardInput != null && !cliProcess.HasExited)
            {
                // Removing before adding keeps exactly one Exited handler when StopDiag is called
                // more than once.
                cliProcess.Exited -= cliProcess_Exited;
                cliProcess.Exited += cliProcess_Exited;
                cliProcess.StandardInput.Write(PARAMETER_CANCEL_DIAG);
            }
        }

        /// <summary>
        /// Reports "RETURN" to the log and output once a cancelled CLI exits.
        /// </summary>
        public void cliProcess_Exited(object sender, EventArgs e)
        {
            OutputProxy proxy = new OutputProxy();
            Logger.getInstance().warn("RETURN");
            proxy.WriteLine("RETURN");
        }

        /// <summary>
        /// Reads each running process entry by its arguments. An entry containing "-diag" stops the
        /// scan. An entry with "-l" starts the HW scan right away. An update, reboot-count or
        /// can-update entry starts it after waiting for the first running process of that name to
        /// exit.
        /// </summary>
        public void RunHardwareScan()
        {
            ProcessBusiness processBusiness = new ProcessBusiness();
            var processList = processBusiness.GetRunningProcessInformation(LORRILIA_APPLICATION_ID);          

            foreach (var proc in processList)
            {
                // This test must stay first, because an entry can hold both "-diag" and "-l".
                if (proc.Contains(LORRILIA_DIAG_PREFIX))
                {
                    break;
                }
                else if (proc.Contains(LORRILIA_CULTURE_PREFIX))
                {
                    Util.RunApplication(Path.Combine(GetLORRILIAPath(), LORRILIA_APPLICATION_ID), LORRILIA_HW_SCAN_ARGS,false);
                }
                else if (proc.Contains(LORRILIA_UPDATE_STATUS_ARGS) || proc.Contains(LORRILIA_REBOOT_COUNT_ARGS) || proc.Contains(LORRILIA_CAN_UPDATE_ARGS))
                {
                    Process[] pc = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(LORRILIA_APPLICATION_ID));

                    if (pc != null && pc.Length > 0)
                    {
                        // Blocks with no timeout until that process exits.
                        pc[0].WaitForExit();
                    }

                    Util.RunApplication(Path.Combine(GetLORRILIAPath(), LORRILIA_APPLICATION_ID), LORRILIA_HW_SCAN_ARGS, false);
                }

            } 
        }

        private string GetCLIPath()
        {
            Boolean is64 = InitialValuesBusiness.Is64BitOperatingSystem;

            // For example, a Path of "C:\X" on a 64-bit OS gives "C:\X\App\ldiag\x64\cli.exe".
            return Path.Combine(GetLORRILIAPath(), "App\\ldiag\\" + ((is64) ? "x64" : "x86") + "\\cli.exe");
        }

        private string GetLORRILIAPath()
        {
            String lorriliaPath = string.Empty;

            var subKeyName = LORRILIA_REG_KEY_PATH;
            // The 64-bit registry view is tried first. The 32-bit view is read only when that
            // value is null or empty.
            lorriliaPath = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, subKeyName, "Path");
            if (lorriliaPath == "" || lorriliaPath == null)
            {
                lorriliaPath = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, subKeyName, "Path");
            }
            return lorriliaPath;
        }

    }
}
