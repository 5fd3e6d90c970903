using System;
using System.IO;
using System.Reflection;

namespace RalleRa
{
    public static class DataTimeHelper
    {
        /// <summary>
        /// When this launcher was built: the last write time of its own assembly file.
        /// </summary>
        public static DateTime BuildDateTime => File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
    }
}
