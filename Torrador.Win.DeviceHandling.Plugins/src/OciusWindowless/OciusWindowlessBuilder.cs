/*
 * Loads the payment plugin assembly by a fixed file name, finds the first type implementing
 * IOciusWindowless through Utils.GetType and creates it with its parameterless constructor. Any
 * load error, including the null check below, surfaces as one plain Exception carrying the
 * original message.
 */
using System;

namespace Torrador.Win.DeviceHandling.Plugins.OciusWindowless
{
    public class OciusWindowlessBuilder
    {
        public static IOciusWindowless GetOciusWindowless()
        {
            System.Reflection.Assembly dllAssembly = null;

            try
            {
                dllAssembly = System.Reflection.Assembly.LoadFrom(@"Torrador.Win.DeviceHandling.Plugins.OciusWindowless.dll");
                if (dllAssembly == null) throw new Exception("Unable to find ocius dll");
            }
            catch (Exception er)
            {
                throw new Exception("Error loading ocius Driver" + er.Message);
            }

            System.Type type = Utils.GetType(dllAssembly, typeof(IOciusWindowless));
            if (type == null) throw new Exception("Unable to find IOciusWindowless");


            return (IOciusWindowless)Activator.CreateInstance(type);

        }
    }
}
