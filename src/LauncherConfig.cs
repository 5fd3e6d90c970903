/*
 * Exposes the launcher's settings as properties backed by one section of a key-value profile file.
 * Each getter reads its key through the helper. Each setter writes one key and saves the file, so
 * every assignment is persisted at once. The constructor opens the file, by default
 * LauncherConfig.gfz in the launcher directory, and seeds defaults only when it has no section.
 */
using RalleRa.Libs;

namespace RalleRa
{
    public class LauncherConfig
    {
        private const string FileName = "LauncherConfig.gfz";
        private const string SectionName = "LauncherConfig";

        private const string LanguageName = "Language";
        private const string GameTypeName = "GameType";
        private const string ServerURLKeyName = "Server";
        private const string BackupKeyName = "Backup";
        private const string BackupPathKeyName = "BackupPath";

        private PrivateProfileStringHelper PrivateProfileStringHelper { get; set; }

        /// <summary>
        /// The getter parses whatever text is stored, so a non-numeric value throws
        /// FormatException.
        /// </summary>
        public int Language 
        { 
            get => int.Parse(PrivateProfileStringHelper.GetValue(SectionName, LanguageName, "")); 
            // Because every setter saves, assigning several properties writes the file once per
            // assignment.
            set
            {
                PrivateProfileStringHelper.SetValue(SectionName, LanguageName, value.ToString()); 
                PrivateProfileStringHelper.Save();
            }
        }

        public string GameType
        {
            get => PrivateProfileStringHelper.GetValue(SectionName, GameTypeName, "");
            set
            {
                PrivateProfileStringHelper.SetValue(SectionName, GameTypeName, value);
                PrivateProfileStringHelper.Save();
            }
        }

        public string Server
        {
            get => PrivateProfileStringHelper.GetValue(SectionName, ServerURLKeyName, "");
            set
            {
                PrivateProfileStringHelper.SetValue(SectionName, ServerURLKeyName, value);
                PrivateProfileStringHelper.Save();
            }
        }

        public string Backup
        {
            get => PrivateProfileStringHelper.GetValue(SectionName, BackupKeyName, "");
            set
            {
                PrivateProfileStringHelper.SetValue(SectionName, BackupKeyName, value);
                PrivateProfileStringHelper.Save();
            }
        }

        public string BackupPath
        {
            get => PrivateProfileStringHelper.GetValue(SectionName, BackupPathKeyName, "");
            set
            {
                PrivateProfileStringHelper.SetValue(SectionName, BackupPathKeyName, value);
                PrivateProfileStringHelper.Save();
            }
        }

        public LauncherConfig(string filePathName = "")
        {
            // A null or empty argument selects the launcher directory, e.g. LauncherDir
            // "C:\Launcher" gives "C:\Launcher\LauncherConfig.gfz".
            if (string.IsNullOrEmpty(filePathName)) filePathName = MainWindowViewModel.LauncherDir + $"\\{FileName}";
            PrivateProfileStringHelper = new PrivateProfileStringHelper(filePathName);

            // Defaults are written only when the file holds no section yet: language 0, server
            // "KOR" and the NX game type and backup path. Saved settings are kept.
            if (PrivateProfileStringHelper.IsEmptySection())
            {
                PrivateProfileStringHelper.SetValue(SectionName, LanguageName, "0");
                PrivateProfileStringHelper.SetValue(SectionName, GameTypeName, NXPath.GameType);
                PrivateProfileStringHelper.SetValue(SectionName, ServerURLKeyName, "KOR");
                PrivateProfileStringHelper.SetValue(SectionName, BackupPathKeyName, NXPath.BackupPathName);
                // Backup starts empty while BackupPath gets the NX backup root.
                PrivateProfileStringHelper.SetValue(SectionName, BackupKeyName, string.Empty);
                PrivateProfileStringHelper.Save();
            }
        }
    }
}
