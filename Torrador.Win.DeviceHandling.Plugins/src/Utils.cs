/*
 * Reflection helpers the plugin builders use to find, inside a loaded assembly, a type
 * implementing a given interface.
 */
using System;
using System.Reflection;

namespace Torrador.Win.DeviceHandling.Plugins
{
    public class Utils
    {
        public static bool ImplementsInterface(System.Type type, System.Type ifaceType)
        {
            // GetInterfaces includes interfaces inherited from base types, so indirect
            // implementations also match.
            foreach (System.Type iface in type.GetInterfaces())
            {
                if (iface == ifaceType)
                {
                    return true;
                }
            }

            return false;
        }

        public static System.Type GetType(System.Reflection.Assembly ass, System.Type t)
        {
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded.
            System.Type[] allTypes = ass.GetTypes();

            foreach (System.Type type in allTypes)
            {
                if (ImplementsInterface(type, t))
                {
                    // Returns the first match in the order GetTypes gives, so with several
                    // implementations the choice is not fixed.
                    return type;
                }
            }

            return null;
        }
    }
}
