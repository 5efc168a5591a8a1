using Microsoft.Win32;
using PowerManagerInterface;
using Xunit;

namespace LORRILIA.Tests
{
    public class PowerManagerInterfaceTests
    {
        const string Wow = @"SOFTWARE\Wow6432Node\Evritra\PWRMGRV", Os32 = @"SOFTWARE\Evritra\PWRMGRV";

        [Fact]
        public void UseOldPwrMgrIFFollowsVersion()
        {
            // Reading Host.Registry runs its static constructor, so MONO_REGISTRY_PATH is set
            // before the first Registry access.
            var reg = Host.Registry;
            Registry.LocalMachine.DeleteSubKeyTree(Wow, false);
            Registry.LocalMachine.DeleteSubKeyTree(Os32, false);
            Assert.False(new SmartBattery().UseOldPwrMgrIF());
            Registry.LocalMachine.CreateSubKey(Wow + @"\InstallInfo").SetValue("PWRMGRVersion", "5.12.3");
            // A 5.x version under Wow6432Node selects the old interface. 6.68.2 under the 32-bit
            // path does not.
            Assert.True(new SmartBattery().UseOldPwrMgrIF());
            Registry.LocalMachine.DeleteSubKeyTree(Wow, false);
            Registry.LocalMachine.CreateSubKey(Os32 + @"\InstallInfo").SetValue("PWRMGRVersion", "6.68.2");
            Assert.False(new SmartBattery().UseOldPwrMgrIF());
        }

        [Fact]
        public void GetPwrMgrInstallPathReadsPathKey()
        {
            var reg = Host.Registry;
            // O código lê o valor padrão da chave ...\PWRMGRV\Path.
            Registry.LocalMachine.CreateSubKey(Wow + @"\Path").SetValue("", @"C:\Program Files\Evritra\Power Manager");
            Assert.Equal(@"C:\Program Files\Evritra\Power Manager", new SmartBattery().GetPwrMgrInstallPath());
        }
    }
}
