// Example host: plays the installer's part. It creates InstallHelper and calls one of its custom
// actions with a session handle of the installer-session stand-in as the first argument and the
// given strings, converted to the method's parameter types, as the others.
using System;
using System.Linq;
using System.Reflection;
using CDInstallHelper;

namespace Example
{
    static class Program
    {
        const int SessionHandle = 1;

        static int Main(string[] args)
        {
            MethodInfo method = typeof(InstallHelper).GetMethods().FirstOrDefault(m => args.Length > 0 && m.Name == args[0] && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                Console.Error.WriteLine("usage: Example.exe METHOD [ARGUMENT ...] (the arguments that follow the session handle)");
                return 2;
            }

            ParameterInfo[] parameterInfos = method.GetParameters();
            object[] parameters = new object[args.Length];
            parameters[0] = SessionHandle;
            for (int i = 1; i < args.Length; i++)
            {
                parameters[i] = Convert.ChangeType(args[i], parameterInfos[i].ParameterType);
            }

            try
            {
                method.Invoke(new InstallHelper(), parameters);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
            return 0;
        }
    }
}
