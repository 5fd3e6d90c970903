/*
 * Loads and saves the game's XML settings, filling in defaults on first load and writing them back
 * only when something was filled in. LoadData strips spaces from ServerType, builds a language
 * table when none was stored, and picks a language index from the current culture when none was
 * selected. It then replaces the table with a fixed six-entry list, which is the table callers
 * see. GetGameLanguage and GetGameLanguageIndex map between a stored index and a language string
 * through that table.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System;
using RalleRa.Libs;
using System.Linq;

namespace RalleRa
{
    [XmlRoot("RootElement")]
    public class GameSettingData
    {
        [XmlElement("ServerType")] public string ServerType { get; set; } = string.Empty;
        [XmlElement("StartUpdate")] public bool StartUpdate { get; set; } = true;
        [XmlElement("IsCheckCRC")] public bool IsCheckCRC { get; set; } = true;
        [XmlElement("IsInternetConnected")] public bool IsInternetConnected { get; set; }
        [XmlElement("GameLanguage")] public GameLanguage[] GameLanguages { get; set; }

        [XmlElement("IsRequiredInstaller")] public bool IsRequiredInstaller { get; set; } = true;
        /// <summary>
        /// -1 means no language has been chosen yet; LoadData replaces it using the current
        /// culture.
        /// </summary>
        [XmlElement("SelectLanguageIndex")] public int SelectLanguageIndex { get; set; } = -1;

        public static GameSettingData LoadData(string path, GameType type)
        {
            GameSettingData data = XmlLoaderHelper.LoadXML<GameSettingData>(path);
            if (data == null) data = new GameSettingData();
            // Removes every space, so "K O R" becomes "KOR".
            if (!string.IsNullOrEmpty(data.ServerType)) data.ServerType = data.ServerType.Replace(" ", string.Empty);

            bool isSaveData = false;
            // Only a missing table triggers this block; the table built here is used just for the
            // culture match below.
            if (data.GameLanguages == null)
            {
                switch(type)
                {
                    case GameType.Wave:
                    case GameType.Home:
                        data.GameLanguages = new GameLanguage[3];
                        data.GameLanguages[0] = new GameLanguage(0, EnumHelper.GetDescription<LanguageType>(LanguageType.KR));
                        data.GameLanguages[1] = new GameLanguage(1, EnumHelper.GetDescription<LanguageType>(LanguageType.US));
                        data.GameLanguages[2] = new GameLanguage(2, EnumHelper.GetDescription<LanguageType>(LanguageType.JP));
                        break;
                    default:
                        data.GameLanguages = new GameLanguage[9];
                        // Each entry's index equals the enum value it is cast from, e.g. i = 2
                        // pairs index 2 with (LanguageType)2.
                        for (int i = 0; i < data.GameLanguages.Length; i++) data.GameLanguages[i] = new GameLanguage(i, EnumHelper.GetDescription<LanguageType>((LanguageType)i));
                        break;
                }

                isSaveData = true;
            }

            if (data.SelectLanguageIndex == -1)
            {
                // Runs while the loaded or just-built table is still in place, so the culture is
                // matched against that table, not against the six-entry list set below.
                data.SelectLanguageIndex = data.GetGameLanguageIndex(System.Globalization.CultureInfo.CurrentCulture);
                isSaveData = true;
            }

            // Rebuilt on every load, overriding whatever was read or built above. The indices skip
            // 3 (the fourth entry carries 4), so a saved SelectLanguageIndex of 3 finds no entry
            // and GetGameLanguage returns "en-US".
            data.GameLanguages = new GameLanguage[6];
            data.GameLanguages[0] = new GameLanguage(0, EnumHelper.GetDescription<LanguageType>(LanguageType.KR));
            data.GameLanguages[1] = new GameLanguage(1, EnumHelper.GetDescription<LanguageType>(LanguageType.US));
            data.GameLanguages[2] = new GameLanguage(2, EnumHelper.GetDescription<LanguageType>(LanguageType.JP));
            data.GameLanguages[3] = new GameLanguage(4, EnumHelper.GetDescription<LanguageType>(LanguageType.CN));
            data.GameLanguages[4] = new GameLanguage(5, EnumHelper.GetDescription<LanguageType>(LanguageType.VN));
            data.GameLanguages[5] = new GameLanguage(6, EnumHelper.GetDescription<LanguageType>(LanguageType.FR));

            // The save happens after the rebuild, so whenever a default was filled in, the
            // six-entry table is what gets written.
            if (isSaveData) SaveData(data, path);
            return data;
        }

        public static bool SaveData(GameSettingData data, string path)
        {
            return XmlLoaderHelper.SaveData(path, data);
        }

        /// <summary>
        /// Looks up the selected entry's Language string and converts it with
        /// EnumHelper.GetLanguageType; an unmatched index converts "en-US".
        /// </summary>
        public LanguageType GetGameLanguageType() => EnumHelper.GetLanguageType(GetGameLanguage(SelectLanguageIndex));
        /// <summary>
        /// An index of -1 means the selected index. The first entry whose Index matches wins; a
        /// null, empty or unmatched table yields "en-US".
        /// </summary>
        public string GetGameLanguage(int index = -1)
        {
            if (index == -1) index = SelectLanguageIndex;

            if (GameLanguages == null || GameLanguages.Length == 0) return "en-US";
            foreach (var data in GameLanguages)
            {
                if (data.Index == index) return data.Language;
            }
            return "en-US";
        }

        public int GetGameLanguageIndex(System.Globalization.CultureInfo cultureInfo)
        {
            if (GameLanguages == null || GameLanguages.Length == 0) return -1;

            foreach (var data in GameLanguages)
            {
                // Substring test against the culture name: an entry matches if its Language string
                // occurs in a name such as "ja-JP", and the first match in table order wins.
                if (cultureInfo.ToString().Contains(data.Language)) return data.Index;
            }
            // No match falls back to the first entry's index rather than -1; -1 comes only from a
            // null or empty table.
            return GameLanguages[0].Index;
        }
    }
}
