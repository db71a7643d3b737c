using System;
using System.Linq;
using System.Reflection;

namespace SoldeVex.PriveBex.Core.Util
{
    public class ReflectionUtil
    {
        public static readonly ReflectionUtil Instance = new ReflectionUtil();

        /// <summary>
        /// Calls the public method of className in the assembly dllName that has methodName and
        /// parameterCount parameters, on a new instance unless it is static. What the method throws
        /// comes out as it is.
        /// </summary>
        public object InvokeMethod(string dllName, string className, string methodName, int parameterCount, ref object[] parameters)
        {
            Type type = Assembly.Load(dllName).GetType(className, true);
            MethodInfo method = type.GetMethods().First(x => x.Name == methodName && x.GetParameters().Length == parameterCount);
            object instance = method.IsStatic ? null : Activator.CreateInstance(type);
            return method.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, parameters, null);
        }
    }
}
