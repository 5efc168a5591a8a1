namespace Entity
{
    /*Módulo do diagnóstico de hardware (cli.exe do ldiag)*/
    public class DiagnosticModule
    {
        public string Token { get; set; }
    }

    /*Dispositivo de um módulo do diagnóstico*/
    public class DiagnosticDevice
    {
        public string Token { get; set; }
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    /*Teste de um módulo do diagnóstico*/
    public class DiagnosticTest
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Token { get; set; }
    }

    /*Disco visto pelo diagnóstico: índice e UID*/
    public class DiskDiag
    {
        public string Index { get; set; }
        public string Uid { get; set; }
    }
}
