/*
 * Loads the gate plugin assembly by a fixed file name and returns a new instance of the first type
 * implementing IPaxton. Load failures are rewrapped as a plain Exception with the original message
 * appended, and a missing implementing type also throws.
 */
using System;
using Torrador.Win.DeviceHandling.Plugins;

namespace Torrador.Win.DeviceHandling.Plugins.Paxton
{
    public class PaxtonBuilder
    {
        public static IPaxton GetPaxton()
        {
            System.Reflection.Assembly dllAssembly = null;

            try
            {
                dllAssembly = System.Reflection.Assembly.LoadFrom(@"Torrador.Win.DeviceHandling.Plugins.Paxton.dll");
                if (dllAssembly == null) throw new Exception("Unable to find Paxton dll");
            }
            catch (Exception er)
            {
                throw new Exception("Error loading Paxton Driver" + er.Message);
            }

            System.Type type = Utils.GetType(dllAssembly, typeof(IPaxton));
            if (type == null) throw new Exception("Unable to find IPaxton");


            // Requires a public parameterless constructor on the found type.
            return (IPaxton)Activator.CreateInstance(type);

        }
    }
}
