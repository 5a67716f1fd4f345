using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    public static class Utils
    {
        /// <summary>
        /// Copies the rest of source into destination, from the current positions of both.
        /// </summary>
        public static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[4096];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Returns a new list without the first count bytes. A count past the end gives an empty list.
        /// </summary>
        public static List<byte> Skip(List<byte> data, int count)
        {
            return data.Skip(count).ToList();
        }
    }
}
