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
            Assert.True(RegistryClass.CreateRegKey(@"SOFTWARE\LorriliaTest\Key"));
            Assert.True(RegistryClass.CreateRegProperty(@"SOFTWARE\LorriliaTest\Key", "Name", "Valor"));
            Assert.Equal("Valor", RegistryClass.GetRegistry(@"SOFTWARE\LorriliaTest\Key").GetValue("Name"));
            // If the key does not exist, setting a property returns false instead of creating the
            // key.
            Assert.False(RegistryClass.CreateRegProperty(@"SOFTWARE\LorriliaTest\Missing", "Name", "x"));
        }

        [Fact]
        public void GetRegKey64And32ReadBothViews()
        {
            var reg = Host.Registry;
            RegistryClass.CreateRegKey(@"SOFTWARE\LorriliaTest\View");
            RegistryClass.CreateRegProperty(@"SOFTWARE\LorriliaTest\View", "Path", "/opt/x64");
            RegistryClass.CreateRegKey(@"SOFTWARE\Wow6432Node\LorriliaTest\View");
            RegistryClass.CreateRegProperty(@"SOFTWARE\Wow6432Node\LorriliaTest\View", "Path", "/opt/x86");
            // O Mono grava values.xml no Flush (ou ao sair); o advapi32 lê o arquivo.
            RegistryClass.GetRegistry(@"SOFTWARE\LorriliaTest\View").Flush();
            // The Wow6432Node key needs its own Flush before it can be read.
            RegistryClass.GetRegistry(@"SOFTWARE\Wow6432Node\LorriliaTest\View").Flush();
            var hklm = RegistryClass64.HKEY_LOCAL_MACHINE;
            Assert.Equal("/opt/x64", RegistryClass64.GetRegKey64(hklm, @"SOFTWARE\LorriliaTest\View", "Path"));
            // The same path read through the 32-bit view returns the Wow6432Node value.
            Assert.Equal("/opt/x86", RegistryClass64.GetRegKey32(hklm, @"SOFTWARE\LorriliaTest\View", "Path"));
            // A missing key gives null, not an exception.
            Assert.Null(RegistryClass64.GetRegKey64(hklm, @"SOFTWARE\LorriliaTest\Missing", "Path"));
        }
    }
}
