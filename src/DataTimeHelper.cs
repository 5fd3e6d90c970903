using System;
using System.IO;

namespace RalleRa
{
    public static class DataTimeHelper
    {
        /// <summary>
        /// When this launcher was built: the last write time of its own exe (a single file, so the
        /// assembly has no file of its own).
        /// </summary>
        public static DateTime BuildDateTime => File.GetLastWriteTime(MainWindowViewModel.ProcessExePath);
    }
}
