// Stand-in: o cli.exe do diagnóstico de hardware do LORRILIA (App\ldiag\x64\cli.exe), que o DiagBusiness
// e o DiagDataBusiness rodam com o protocolo "--LORRILIA". Responde a partir de STUB_HOST_DIR/ldiag.txt:
//   module <token>               um módulo de diagnóstico
//   device <id>|<nome>           um dispositivo do último módulo
//   test <nome>|<id>[|<result>]  um teste do último módulo (result padrão: PASSED)
//   disk <index>|<uid>           um disco que o diagnóstico conhece (lista "-L -D")
//   delay <ms>                   pausa entre as linhas de progresso de uma execução (padrão 200)
// Saída com "\r\n", como o DiagBusiness separa.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

class Cli
{
    class Module { public string Token; public List<string[]> Devices = new List<string[]>(); public List<string[]> Tests = new List<string[]>(); }

    static List<Module> modules = new List<Module>();
    static List<string[]> disks = new List<string[]>();
    static int delay = 200;
    static volatile bool canceled;

    static void Out(string line)
    {
        Console.Out.Write(line + "\r\n");
        Console.Out.Flush();
    }

    static int Main(string[] args)
    {
        if (args.Length == 0 || args[0] != "--LORRILIA")
        {
            Console.Error.WriteLine("usage: cli --LORRILIA -A | -M<module> -D | -M<module> -L | -L -D | [-M<module>...]");
            return 1;
        }
        Load(StubHost.File("ldiag.txt"));

        List<string> tokens = args.Where(a => a.StartsWith("-M")).Select(a => a.Substring(2)).ToList();
        bool listTests = args.Contains("-L"), listDevices = args.Contains("-D");

        if (args.Contains("-A"))
            foreach (Module m in modules) Out("MODULE:::" + m.Token);
        else if (listDevices && tokens.Count == 0)
            foreach (string[] d in disks) Out(d[0] + ":::" + d[1]);
        else if (listDevices)
            foreach (Module m in Selected(tokens)) foreach (string[] d in m.Devices) { Out("ID:::" + d[0]); Out("DISPLAY_NAME:::" + d[1]); }
        else if (listTests)
            foreach (Module m in Selected(tokens)) foreach (string[] t in m.Tests) Out(t[0] + ":::" + t[1]);
        else
            return Run(tokens.Count == 0 ? modules : Selected(tokens));
        return 0;
    }

    static IEnumerable<Module> Selected(List<string> tokens)
    {
        return modules.Where(m => tokens.Any(t => string.Equals(t, m.Token, StringComparison.OrdinalIgnoreCase)));
    }

    // Roda os testes dos módulos, com progresso; "a" na entrada cancela
    static int Run(IEnumerable<Module> selected)
    {
        Thread input = new Thread(() =>
        {
            int c;
            while ((c = Console.In.Read()) >= 0)
                if (c == 'a') { canceled = true; return; }
        });
        input.IsBackground = true;
        input.Start();

        foreach (Module m in selected)
        {
            foreach (string[] t in m.Tests)
            {
                Out("TEST:::" + m.Token + ":::" + t[1]);
                for (int progress = 0; progress <= 100; progress += 25)
                {
                    if (canceled) { Out("CANCELED"); return 2; }
                    Out("PROGRESS:::" + t[1] + ":::" + progress);
                    Thread.Sleep(delay);
                }
                Out("RESULT:::" + t[1] + ":::" + (t.Length > 2 ? t[2] : "PASSED"));
            }
        }
        Out("FINISHED");
        return 0;
    }

    static void Load(string file)
    {
        if (!File.Exists(file))
            return;
        foreach (string raw in File.ReadAllLines(file))
        {
            string line = raw.Trim();
            int space = line.IndexOf(' ');
            if (line.Length == 0 || line.StartsWith("#") || space < 0)
                continue;
            string kind = line.Substring(0, space);
            string[] fields = line.Substring(space + 1).Split('|').Select(f => f.Trim()).ToArray();

            if (kind == "module") modules.Add(new Module { Token = fields[0] });
            else if (kind == "device" && modules.Count > 0) modules[modules.Count - 1].Devices.Add(fields);
            else if (kind == "test" && modules.Count > 0) modules[modules.Count - 1].Tests.Add(fields);
            else if (kind == "disk") disks.Add(fields);
            else if (kind == "delay") delay = int.Parse(fields[0]);
        }
    }
}
