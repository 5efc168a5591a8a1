// Stand-in: o Agendador de Tarefas do Windows (Task Scheduler), só o que TaskSchdlr.Task usa.
// Uma pasta do agendador é uma pasta em STUB_HOST_DIR/tasks; uma tarefa registrada é o arquivo <nome>.xml dela.
// Não executa nada: o estado de uma tarefa é o registrado ou o escrito no arquivo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler
{
    public enum TaskState { Disabled, Ready, Running }

    public class Trigger
    {
        public string Kind = "Time";    // Time: em Start, repetindo a cada Interval; Boot: a cada inicialização
        public DateTime Start;
        public string Interval = "";    // duração ISO 8601 (P1D, P7D, P1M, PT1M); vazio: uma vez só
    }

    public class RegisteredTask
    {
        public string Name;
        public string Folder;
        public bool Enabled = true;
        public TaskState State = TaskState.Ready;
        public List<Trigger> Triggers = new List<Trigger>();
        public string Program = "";
        public string Arguments = "";
    }

    public class TaskService
    {
        private const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss";

        public bool FolderExists(string folder)
        {
            return Directory.Exists(FolderPath(folder));
        }

        public void CreateFolder(string folder)
        {
            Directory.CreateDirectory(FolderPath(folder));
        }

        // Cria ou substitui a tarefa; a pasta precisa existir, como no Windows.
        public void RegisterTask(RegisteredTask task)
        {
            if (!FolderExists(task.Folder))
                throw new DirectoryNotFoundException("The system cannot find the path specified: " + task.Folder);
            // Registering always leaves a task Ready or Disabled and nothing starts it later, so
            // Running only comes from an edited file, unlike Windows, whose triggers run the task.
            task.State = task.Enabled ? TaskState.Ready : TaskState.Disabled;
            new XElement("Task",
                new XAttribute("Enabled", task.Enabled),
                new XAttribute("State", task.State),
                task.Triggers.Select(t => new XElement("Trigger", new XAttribute("Kind", t.Kind),
                    new XAttribute("Start", t.Start.ToString(DATE_FORMAT, CultureInfo.InvariantCulture)), new XAttribute("Interval", t.Interval))),
                new XElement("Exec", new XAttribute("Program", task.Program), new XAttribute("Arguments", task.Arguments)))
                .Save(TaskPath(task.Folder, task.Name));
        }

        // null quando a tarefa não existe.
        public RegisteredTask GetTask(string folder, string name)
        {
            string file = TaskPath(folder, name);
            if (!File.Exists(file))
                return null;
            XElement xml = XElement.Load(file);
            XElement exec = xml.Element("Exec");
            RegisteredTask task = new RegisteredTask
            {
                Name = name,
                Folder = folder,
                Enabled = (bool)xml.Attribute("Enabled"),
                State = (TaskState)Enum.Parse(typeof(TaskState), (string)xml.Attribute("State")),
                Program = (string)exec.Attribute("Program"),
                Arguments = (string)exec.Attribute("Arguments")
            };
            foreach (XElement t in xml.Elements("Trigger"))
                task.Triggers.Add(new Trigger
                {
                    Kind = (string)t.Attribute("Kind"),
                    Start = DateTime.ParseExact((string)t.Attribute("Start"), DATE_FORMAT, CultureInfo.InvariantCulture),
                    Interval = (string)t.Attribute("Interval")
                });
            return task;
        }

        public void DeleteTask(string folder, string name)
        {
            string file = TaskPath(folder, name);
            if (!File.Exists(file))
                throw new FileNotFoundException("The system cannot find the file specified.", name);
            File.Delete(file);
        }

        // "\LORRILIA" -> STUB_HOST_DIR/tasks/LORRILIA; "\" é a raiz tasks/.
        private static string FolderPath(string folder)
        {
            List<string> parts = new List<string> { "tasks" };
            parts.AddRange(folder.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
            return StubHost.File(parts.ToArray());
        }

        private static string TaskPath(string folder, string name)
        {
            return Path.Combine(FolderPath(folder), name + ".xml");
        }
    }
}
