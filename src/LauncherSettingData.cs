/*
 * Holds the launcher's own XML settings. LoadData falls back to defaults when nothing is loaded
 * and stores the current culture name as the selected language the first time. On every load it
 * also replaces the launcher language list with a fixed six-entry set before returning. The
 * instance SaveData and its static wrapper write the same object back through XmlLoaderHelper.
 */
using System.Xml;
using System.Xml.Serialization;

namespace RalleRa
{
    [XmlRoot("RootElement")]
    public class LauncherSettingData
    {
        [XmlElement("SelectLanguage")] public string SelectLanguage { get; set; } = string.Empty;
        [XmlElement("LauncherSetting")] public string LauncherSetting { get; set; } = string.Empty;
        [XmlElement("IsGameSearch")] public bool IsGameSearch { get; set; }
        [XmlElement("IsStartUpdate")] public bool IsStartUpdate { get; set; } = true;
        [XmlElement("GameRoot")] public string GameRoot { get; set; } = string.Empty;
        [XmlElement("IsAutoBackup")] public bool IsAutoBackup { get; set; } = true;
        [XmlElement("IsLauncherUpdate")] public bool IsLauncherUpdate { get; set; } = true;
        [XmlElement("LauncherLanguage")] public LanguageType[] LauncherLanguages { get; set; }

        public bool SaveData(string path) => XmlLoaderHelper.SaveData(path, this);
        public static bool SaveData(LauncherSettingData data, string path) => data.SaveData(path);

        public static LauncherSettingData LoadData(string path)
        {
            LauncherSettingData data = XmlLoaderHelper.LoadXML<LauncherSettingData>(path);
            if (data == null) data = new LauncherSettingData();

            if (string.IsNullOrEmpty(data.SelectLanguage))
            {
                data.SelectLanguage = System.Globalization.CultureInfo.CurrentCulture.ToString();
                // Saved before the language list is rebuilt, so the list written here is whatever
                // was loaded, which may be null.
                SaveData(data, path);
            }

            // Rebuilt on every load, so a list stored in the file is ignored; it reaches the file
            // only if a later SaveData call writes it.
            data.LauncherLanguages = new LanguageType[6];
            data.LauncherLanguages[0] = LanguageType.KR;
            data.LauncherLanguages[1] = LanguageType.US;
            data.LauncherLanguages[2] = LanguageType.JP;
            data.LauncherLanguages[3] = LanguageType.CN;
            data.LauncherLanguages[4] = LanguageType.VN;
            data.LauncherLanguages[5] = LanguageType.FR;

            return data;
        }

        /// <summary>
        /// Case-insensitive, so "Debug" or "DEBUG" turns debug mode on. LauncherSetting starts as
        /// an empty string, so a fresh object returns false.
        /// </summary>
        public bool IsDebugMode() => ("DEBUG".ToLower()).Equals(LauncherSetting.ToLower());
    }
}
