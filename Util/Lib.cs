using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Util
{
    /*Chamada por reflexão de um método estático de "ns.className" no assembly ns*/
    public static class Lib
    {
        public static List<Dictionary<string, string>> InvokeMethod(string ns, string className, string method, object[] args)
        {
            args = args ?? new object[0];
            Type type = Type.GetType(ns + "." + className + "," + ns, true);
            MethodInfo info = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
            if (info == null)
                throw new MissingMethodException(type.FullName, method);

            ParameterInfo[] parameters = info.GetParameters();
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                values[i] = args[i] == null || parameters[i].ParameterType.IsInstanceOfType(args[i])
                    ? args[i]
                    : parameters[i].ParameterType.IsEnum
                        ? Enum.Parse(parameters[i].ParameterType, Convert.ToString(args[i], CultureInfo.InvariantCulture))
                        : Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);

            object result;
            try
            {
                result = info.Invoke(null, values);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            if (result is Dictionary<string, string>)
                return new List<Dictionary<string, string>> { (Dictionary<string, string>)result };
            return result as List<Dictionary<string, string>>;
        }
    }
}
