// Stand-in: parte comum dos stand-ins do host Windows (ver README, "Stand-ins").
// A pasta do PC simulado: STUB_HOST_DIR, ou machine/ ao lado dos binários.
using System;
using System.IO;

internal static class StubHost
{
    public static string Dir
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable("STUB_HOST_DIR");
            return string.IsNullOrEmpty(dir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine") : dir;
        }
    }

    public static string File(params string[] parts)
    {
        var all = new string[parts.Length + 1];
        all[0] = Dir;
        Array.Copy(parts, 0, all, 1, parts.Length);
        return Path.Combine(all);
    }
}
