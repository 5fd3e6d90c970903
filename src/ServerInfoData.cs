/*
 * An XML-serialized list of ServerData entries under the root InfoData, with the entries held as
 * Items by the base class. The list resolves a server address for a game type, picking by URL for
 * some game types and by country for the rest. It also counts how many entries exist for a game
 * type.
 */
using System;
using System.Xml.Serialization;

namespace RalleRa
{
    [XmlRoot("InfoData")]
    public class ServerInfoData : BaseInfoData<ServerData>
    {
        /// <summary>
        /// For the listed game types, only the url picks the entry; a null or empty url gives an
        /// empty string. The second pass strips "&lt;gametype&gt;_" from the ID and tests whether
        /// the url contains what is left. For example, ID "simgolf2_golfnow_abc" leaves "abc".
        /// Matches in both passes call GetServerAddress with null.
        /// </summary>
        public string GetServerAddress(GameType gameType, ServerCountryType country, string url = null)
        {
            if(gameType == GameType.korea_world_golfnow
                || gameType == GameType.simgolf2_golfnow
                || gameType == GameType.seongjin3_golfnow
                || gameType == GameType.simgolf1_star_ii
                || gameType == GameType.simgolf1_fly_ii
                || gameType == GameType.seongjin3_top1
                || gameType == GameType.damisc_kingtigerkakao)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    foreach (ServerData serverData in Items)
                    {
                        // The url is lowercased but ID is not, so an ID containing capitals never
                        // matches here and can only match in the next pass.
                        if (serverData.GameType.ToLower().Equals(gameType.ToString().ToLower())
                            && url.ToLower().Equals(serverData.ID))
                        {
                            return serverData.GetServerAddress(null);
                        }
                    }

                    foreach (ServerData serverData in Items)
                    {
                        if (serverData.GameType.ToLower().Equals(gameType.ToString().ToLower()))
                        {
                            string idSuffix = serverData.ID.Replace($"{serverData.GameType.ToLower()}_", "");
                            if (url.ToLower().Contains(idSuffix.ToLower()))
                            {
                                return serverData.GetServerAddress(null);
                            }
                        }
                    }
                }
            }
            else
            {
                // For other game types, the first entry with a matching game type and country
                // wins, and the url is passed on to it.
                foreach (ServerData serverData in Items)
                {
                    if (serverData.GameType.ToLower().Equals(gameType.ToString().ToLower()))
                    {
                        if (EnumHelper.GetServerCountryType(serverData.Country).Equals(EnumHelper.GetServerCountryType(country.ToString())))
                        {
                            return serverData.GetServerAddress(url);
                        }
                    }
                }

                foreach (ServerData serverData in Items)
                {
                    // The fallback is an entry whose ID equals its GameType exactly, case
                    // included.
                    if (serverData.GameType.ToLower().Equals(gameType.ToString().ToLower()) && serverData.ID.Equals(serverData.GameType))
                    {
                        return serverData.GetServerAddress(url);
                    }
                }
            }

            // Reached when no pass found an entry.
            return string.Empty;
        }

        /// <summary>
        /// Game types are compared case-insensitively, so this counts every entry for that game,
        /// whatever its country.
        /// </summary>
        public int GetServerCountryCount(GameType gameType)
        {
            int count = 0;
            foreach (ServerData serverData in Items)
            {
                if (serverData.GameType.ToLower().Equals(gameType.ToString().ToLower()))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
