namespace Entity
{
    /*Tipo de chamada aceito pelo LORRILIAService (primeiro argumento)*/
    public enum MethodType
    {
        WMI
    }
}
