using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORRILIA.Tests
{
    // Estado do PC de teste: um registro Mono por processo (o Mono lê MONO_REGISTRY_PATH uma vez) e uma pasta STUB_HOST_DIR por teste.
    public static class Host
    {
        public static readonly string Registry;

        static Host()
        {
            Registry = Path.Combine(Path.GetTempPath(), "lorrilia-reg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Registry);
            // Set in the static constructor, before any registry access. Mono reads
            // MONO_REGISTRY_PATH only once, so every test in the process shares this one registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
        }

        // Uma pasta nova para os stand-ins; devolve o caminho.
        public static string Fresh()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lorrilia-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Code started after this call writes under this folder, so each test starts with no
            // WMI data, events or logs.
            Environment.SetEnvironmentVariable("STUB_HOST_DIR", dir);
            return dir;
        }
    }
}
