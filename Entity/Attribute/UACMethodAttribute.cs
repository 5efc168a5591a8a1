using System;

namespace Entity.Attribute
{
    /*Marca os métodos dos controllers que precisam rodar como administrador*/
    [AttributeUsage(AttributeTargets.Method)]
    public class UACMethodAttribute : System.Attribute
    {
    }
}
