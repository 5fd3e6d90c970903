/*
 * Lists the supported languages, each tagged through a Description attribute with a locale string.
 */
using System.ComponentModel;

namespace RalleRa;

public enum LanguageType
{
    [Description("ko-KR")] KR,
    [Description("en-US")] US,
    [Description("ja-JP")] JP,
    [Description("zh-TW")] TW,
    [Description("zh-CN")] CN,
    [Description("vi-VN")] VN,
    [Description("fr_FR")] FR,
    [Description("es_ES")] ES,
    [Description("de_DE")] DE,
    /// <summary>
    /// MAX comes last, so its value 9 equals the number of locale members before it.
    /// </summary>
    [Description("MAX")] MAX,
}
