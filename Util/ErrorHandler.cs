using System;

namespace Util
{
    /*Log de erros do serviço (error.log): data, mensagem e pilha de cada exceção*/
    public class ErrorHandler
    {
        private static ErrorHandler instance;

        public static ErrorHandler getInstance()
        {
            if (instance == null)
                instance = new ErrorHandler();
            return instance;
        }

        public void handle(Exception ex)
        {
            LogFile.Append("error.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex);
        }
    }
}
