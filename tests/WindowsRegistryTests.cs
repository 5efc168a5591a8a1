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
    }
}
