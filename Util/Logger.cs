using System;
using System.Collections;
using System.Collections.Generic;

namespace Util
{
    /*Log do serviço (LORRILIAService.log): uma linha por chamada com data, nível e mensagem*/
    public class Logger
    {
        private static Logger instance;

        public static Logger getInstance()
        {
            if (instance == null)
                instance = new Logger();
            return instance;
        }

        public void info(params object[] message)
        {
            Write("INFO", message);
        }

        public void warn(string message)
        {
            Write("WARN", message);
        }

        private static void Write(string level, params object[] message)
        {
            var parts = new List<string>();
            foreach (var item in message ?? new object[0])
            {
                if (item is IEnumerable && !(item is string))
                    foreach (var sub in (IEnumerable)item)
                        parts.Add(Convert.ToString(sub));
                else
                    parts.Add(Convert.ToString(item));
            }
            LogFile.Append("LORRILIAService.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + string.Join(" ", parts));
        }
    }
}
