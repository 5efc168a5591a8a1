using System;
using System.Diagnostics;
using System.Windows.Automation;
using System.Threading;

namespace OpenPerformanceTaskManager
{
    internal class Program
    {
        /// <summary>
        /// Opens Task Manager on its Performance tab through UI Automation. Afterwards it always
        /// ends every copy of this tool, including itself.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {

                double osVersion = Environment.OSVersion.Version.Major;
                double osRelease = Environment.OSVersion.Version.Minor;

                //Method can be used on Windows 8, 6.3 and 6.2.
                bool useMethod = ((osVersion == 6 && osRelease >= 2) || osVersion > 6);

                #region 
                //Restart any running Task Manager.
                SetTaskManager();

                #endregion


                ProcessStartInfo processStartInfo = new ProcessStartInfo("taskmgr");

                //Start and wait the input delay.
                Process newTaskMgrProccess = Process.Start(processStartInfo);
                // i is decremented before each sleep, so there are at most 4 waits of 1.5 s, about
                // 6 s in all.
                int i = 5;
                while (true)
                {
                    if ((i = i - 1) == 0) break;

                    Thread.Sleep(1500);
                    if (newTaskMgrProccess.MainWindowHandle != IntPtr.Zero)
                        break;
                }
                // Blocks until the new instance's message loop is idle, even when no window handle
                // was seen.
                newTaskMgrProccess.WaitForInputIdle();

               
                // With no main window it gives up. The finally block still kills this process.
                if (newTaskMgrProccess.MainWindowHandle == IntPtr.Zero)
                    return;
                AutomationElement root = AutomationElement.RootElement;

                //Get the Task Manager window.
                AutomationElement elementTaskManager = AutomationElement.FromHandle(newTaskMgrProccess.MainWindowHandle);

                //Wait rendering.
                if (useMethod)
                {
                    //Wait for the main pane.
                    AutomationElement paneClass = elementTaskManager.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Pane));
                    AutomationElement tabControl = null;
                    // Each retry loop here polls up to 19 times at 500 ms, about 9.5 s. i goes
                    // from 19 down to 1.
                    i = 20;
                    while (paneClass == null && (i = i - 1) > 0)
                    {
                        Thread.Sleep(500);
                        paneClass = elementTaskManager.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Pane));
                    }

                    //Same task from paneClass children.
                    AutomationElement simpleViewButton = paneClass.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button));

                    i = 20;
                    while (simpleViewButton == null && (i = i - 1) > 0)
                    {
                        Thread.Sleep(500);
                        simpleViewButton = paneClass.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button));
                    }

                    AutomationElement paneNewTaskMgr = elementTaskManager.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Pane));

                    //Try get button click.
                    tabControl = paneNewTaskMgr.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Tab));

                    // The button is clicked only while no Tab control is present, i.e. while the
                    // compact view is shown.
                    if (simpleViewButton != null && tabControl == null)
                    {
                        InvokePattern invokePattern = simpleViewButton.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
                        invokePattern.Invoke();
                    }

                    //Get again the new automation element control.
                    tabControl = paneNewTaskMgr.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Tab));


                    i = 20;
                    while (tabControl == null && (i = i - 1) > 0)
                    {
                        Thread.Sleep(500);
                        tabControl = paneNewTaskMgr.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Tab));
                    }

                    AutomationElementCollection tabElements = null;

                    while (tabElements == null)
                    {
                        //Find all tab items.
                        tabElements = tabControl.FindAll(TreeScope.Descendants, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.TabItem));
                    }

                    // Index 1 is treated as the Performance tab in this layout. The older layout
                    // below uses index 3. Both depend on Task Manager's tab order.
                    AutomationElement performanceTab = tabElements[1];
                    //Focus the Performance tab.
                    performanceTab.SetFocus();
                }
                else
                {
                    Condition findTabType = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Tab);
                    Condition findTabItemType = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.TabItem);

                    AutomationElement tabControl = elementTaskManager.FindFirst(TreeScope.Descendants, findTabType);
                    AutomationElementCollection tabElements = tabControl.FindAll(TreeScope.Descendants, findTabItemType);
                    // Index 3 is the Performance tab in the classic tab layout.
                    AutomationElement performanceTab = tabElements[3];
                    //Focus the Performance tab.
                    performanceTab.SetFocus();
                }


            }
            catch { }
            finally
            {
                //Kill other instances and the current process.
                try
                {
                    // Other copies are killed first. Killing the current process ends execution,
                    // so it has to come last.
                    Process[] allOpenPerformanceTaskMgrProc = Process.GetProcessesByName("OpenPerformanceTaskManager");
                    Process currentProc = Process.GetCurrentProcess();

                    foreach (Process p in allOpenPerformanceTaskMgrProc)
                        if (currentProc.Id != p.Id)
                            p.Kill();

                    currentProc.Kill();
                }
                catch { }
            }
        }
        /// <summary>
        /// Kills every Task Manager, starts one and waits for it to be idle, then kills all of them
        /// again. The wait ensures the new instance exists before the second kill.
        /// </summary>
        private static void SetTaskManager()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("taskmgr.exe");
            Process[] alltaskMgr = Process.GetProcessesByName("taskmgr");
            foreach (Process p in alltaskMgr) p.Kill();
            Process newTaskMgr = Process.Start(processStartInfo);
            newTaskMgr.WaitForInputIdle();
            alltaskMgr = Process.GetProcessesByName("taskmgr");
            foreach (Process p in alltaskMgr) p.Kill();

        }

    }
}
