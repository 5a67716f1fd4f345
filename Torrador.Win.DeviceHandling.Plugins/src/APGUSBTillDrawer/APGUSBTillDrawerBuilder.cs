/*
 * Loads the till drawer plugin assembly by a fixed file name and returns a new instance of the
 * first type in it that implements IAPGUSBTillDrawer. Any load failure is rewrapped as a plain
 * Exception that carries the original message.
 */
using System;
using Torrador.Win.DeviceHandling.Plugins;

namespace Torrador.Win.DeviceHandling.Plugins.APGUSBTillDrawer
{
    public class APGUSBTillDrawerBuilder
    {
        public static IAPGUSBTillDrawer GetTillDrawer()
        {
            System.Reflection.Assembly dllAssembly = null;

            try
            {
                dllAssembly = System.Reflection.Assembly.LoadFrom(@"Torrador.Win.DeviceHandling.Plugins.APGUSBTillDrawer.dll");
                if (dllAssembly == null) throw new Exception("Unable to find APGUSBTillDrawer dll");
            }
            catch (Exception er)
            {
                throw new Exception("Error loading APGUSBTillDrawer Driver" + er.Message);
            }

            System.Type type = Utils.GetType(dllAssembly, typeof(IAPGUSBTillDrawer));
            if (type == null) throw new Exception("Unable to find IAPGUSBTillDrawer");


            // The found type needs a public parameterless constructor, or this call throws.
            return (IAPGUSBTillDrawer)Activator.CreateInstance(type);

        }
    }

}
