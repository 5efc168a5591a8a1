namespace Util
{
    /*Saída do diagnóstico para o front-end: cada linha vai para LocalApplicationData\LORRILIA\log\output.log,
      que o front-end acompanha enquanto o cli.exe roda*/
    public class OutputProxy
    {
        public void WriteLine(string line)
        {
            LogFile.Append("output.log", line);
        }
    }
}
