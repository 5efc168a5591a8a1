using System;
using System.Collections.Generic;
using System.Reflection;

using Entity;
using Entity.Attribute;
using RenvoVel;
using Util;

namespace LORRILIAService
{
    /// <summary>
    /// Console entry point that picks an action from the first argument and prints results as
    /// "key:::value" lines.
    /// </summary>
    public static class Service
    {
        private const string INITIALIZE = "-initialize";
        private const string FINALIZE = "-finalize";
        private const string NAMESPACE = "RenvoVel";

        private static void Main(string[] args)
        {
            var msg = new List<string>();

            msg.Add("Init");
            msg.Add(NAMESPACE);

            if (args != null && args.Length > 0)
            {
                foreach (var item in args)
                {
                    msg.Add(item);
                }
            }

            Logger.getInstance().info(msg.ToArray());

            if (args.Length > 0)
            {
                var arg = args[0];

                if (arg == INITIALIZE)
                {
                    WMIController.Initialize();
                }
                else if (arg == MethodType.WMI.ToString())
                {
                    try
                    {
                        CallMethod(NAMESPACE, args);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ERRO:::" + ex.Message);
                        ErrorHandler.getInstance().handle(ex);
                    }
                }
                else if (arg == FINALIZE)
                {
                    WMIController.Finalize();
                }
                else
                {
                    Console.WriteLine("ERRO:::MethodType not equal a WMI.");
                }
            }
            else
            {
                Console.WriteLine("ERRO:::No args was passed.");
            }

            Logger.getInstance().info("End", NAMESPACE, args);
        }

        public static void CallMethod(string namespaceName, string[] args)
        {
            List<Dictionary<string, string>> result = null;

            // Expects args as mode, class, method, then parameters. Fewer than three args throws
            // here, and Main reports it. Parameters are always passed as strings.
            var className = args[1];
            var methodName = args[2];

            var parameters = new List<object>();
            for (int i = 3; i < args.Length; i++)
            {
                parameters.Add(args[i]);
            }

            if (MustLaunchLORRILIAServiceAsAdministrator(namespaceName, className, methodName))
            {
                // Relaunches this executable with the same arguments. This process prints no
                // result for the call.
                Util.Util.RunAsAdministrator(Assembly.GetExecutingAssembly().Location, args);
            }
            else
            {
                result = Lib.InvokeMethod(namespaceName, className, methodName, parameters.ToArray());

                FormatOutput(result);
            }
        }

        private static void FormatOutput(List<Dictionary<string, string>> result, bool encoded = true)
        {
            if (result != null)
            {
                foreach (var item in result)
                {
                    foreach (var keyPair in item)
                    {
                        if (encoded)
                        {
                            // Keys are printed as-is; only values are encoded and then
                            // hex-converted.
                            Console.WriteLine("{0}:::{1}", keyPair.Key, Util.Util.ConvertToHexadecimal(Util.Util.GetStringEncode(keyPair.Value)));
                        }
                        else
                        {
                            Console.WriteLine("{0}:::{1}", keyPair.Key, keyPair.Value);
                        }
                    }
                }
            }
        }

        private static bool MustLaunchLORRILIAServiceAsAdministrator(string controllerNamespace, string controllerName, string methodName)
        {
            // Checking the current privilege stops an elevated relaunch from relaunching itself
            // again.
            return AdministratorPrivilegesRequired(controllerNamespace, controllerName, methodName) && !Util.Util.RunningAsAdministrator();
        }

        private static bool AdministratorPrivilegesRequired(string controllerNamespace, string controllerName, string methodName)
        {
            var result = false;

            try
            {
                // Assumes the assembly is named like the namespace, e.g. "RenvoVel.Foo,RenvoVel".
                // An unresolved class or method throws here, is handled, and yields false, so the
                // call then runs without elevation.
                var klass = System.Type.GetType(controllerNamespace + "." + controllerName + "," + controllerNamespace);

                var method = klass.GetMethod(methodName);

                // Only the attribute declared directly on the method counts; inherited ones are
                // ignored.
                var attributes = method.GetCustomAttributes(typeof(UACMethodAttribute), false);

                result = attributes != null && attributes.Length > 0;
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().handle(ex);
            }

            return result;
        }
    }
}
