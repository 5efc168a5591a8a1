using WindowsRegistry;
using Xunit;

namespace LORRILIA.Tests
{
    public class WindowsRegistryTests
    {
        [Fact]
        public void CreateKeyAndPropertyThenRead()
        {
            var reg = Host.Registry;
            Assert.True(RegistryClass.CreateRegKey(@"SOFTWARE\LorriliaTest\L1"));
            Assert.True(RegistryClass.CreateRegProperty(@"SOFTWARE\LorriliaTest\L1", "Name", "Valor"));
            Assert.Equal("Valor", RegistryClass.GetRegistry(@"SOFTWARE\LorriliaTest\L1").GetValue("Name"));
            Assert.False(RegistryClass.CreateRegProperty(@"SOFTWARE\LorriliaTest\Missing", "Name", "x"));
        }

        [Fact]
        public void GetRegKey64And32ReadBothViews()
        {
            var reg = Host.Registry;
            RegistryClass.CreateRegKey(@"SOFTWARE\LorriliaTest\L1View");
            RegistryClass.CreateRegProperty(@"SOFTWARE\LorriliaTest\L1View", "Path", "/opt/x64");
            RegistryClass.CreateRegKey(@"SOFTWARE\Wow6432Node\LorriliaTest\L1View");
            RegistryClass.CreateRegProperty(@"SOFTWARE\Wow6432Node\LorriliaTest\L1View", "Path", "/opt/x86");
            // O Mono grava values.xml no Flush (ou ao sair); o advapi32 lê o arquivo.
            RegistryClass.GetRegistry(@"SOFTWARE\LorriliaTest\L1View").Flush();
            RegistryClass.GetRegistry(@"SOFTWARE\Wow6432Node\LorriliaTest\L1View").Flush();
            var hklm = RegistryClass64.HKEY_LOCAL_MACHINE;
            Assert.Equal("/opt/x64", RegistryClass64.GetRegKey64(hklm, @"SOFTWARE\LorriliaTest\L1View", "Path"));
            Assert.Equal("/opt/x86", RegistryClass64.GetRegKey32(hklm, @"SOFTWARE\LorriliaTest\L1View", "Path"));
            Assert.Null(RegistryClass64.GetRegKey64(hklm, @"SOFTWARE\LorriliaTest\Missing", "Path"));
        }
    }
}
