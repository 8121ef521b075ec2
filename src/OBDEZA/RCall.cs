using System;
using System.Reflection;

namespace OBDEZA
{
    /// <summary>
    /// Calls a method named by class and method name, by reflection.
    /// </summary>
    public static class RCall
    {
        const BindingFlags kFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// instance is null for a static method; args pick among overloads by count and type.
        /// </summary>
        public static void CallMtd(string className, string mtdName, object instance, params object[] args)
        {
            Type type = _FindType(className);
            if (type == null)
            {
                Dbg.LogErr("RCall.CallMtd: unknown class: {0}", className);
                return;
            }

            foreach (MethodInfo mtd in type.GetMethods(kFlags))
            {
                if (mtd.Name != mtdName || mtd.IsStatic != (instance == null) || !_Fits(mtd.GetParameters(), args))
                    continue;

                mtd.Invoke(instance, args);
                return;
            }

            Dbg.LogErr("RCall.CallMtd: no method {0}.{1} taking {2} argument(s) of those types", className, mtdName, args.Length);
        }

        static bool _Fits(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length)
                return false;
            for (int i = 0; i < ps.Length; ++i)
            {
                Type pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }

        static Type _FindType(string className)
        {
            Type type = Type.GetType(className);
            if (type != null)
                return type;

            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(className);
                if (type != null)
                    return type;
            }

            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }

                foreach (Type t in types)
                {
                    if (t != null && t.Name == className)
                        return t;
                }
            }
            return null;
        }
    }
}
