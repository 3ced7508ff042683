using System;
using System.IO;
using System.Reflection;

namespace TelvoDex.Information
{
    /// <summary>
    /// The library's protocol version, sent at sign-in, and the build time of the loaded assembly.
    /// </summary>
    public static class TelvoDexInfo
    {
        public const byte com_majorversion = 1;
        public const byte com_minorversion = 0;

        /// <summary>
        /// The time stamp the linker wrote into the assembly's PE header (seconds since 1970, UTC).
        /// </summary>
        public static DateTime RetrieveLinkerTimestamp()
        {
            byte[] buffer = new byte[2048];
            using (FileStream stream = new FileStream(Assembly.GetExecutingAssembly().Location, FileMode.Open, FileAccess.Read))
            {
                stream.Read(buffer, 0, buffer.Length);
            }

            int peHeaderOffset = BitConverter.ToInt32(buffer, 60);
            int secondsSince1970 = BitConverter.ToInt32(buffer, peHeaderOffset + 8);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970);
        }
    }
}
