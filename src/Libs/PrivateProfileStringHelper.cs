/*
 * Reads a text file of bracketed section headers and key=value lines into a two-level dictionary,
 * edits it in memory and writes it back. The constructor loads the file once. GetValue and
 * SetValue then work only on that in-memory copy, and nothing reaches disk until Save rewrites the
 * whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RalleRa.Libs;

internal class PrivateProfileStringHelper
{
    /// <summary>
    /// Both the outer and the inner dictionaries ignore case, so "Main" and "MAIN" name the same
    /// section or key.
    /// </summary>
    readonly Dictionary<string, Dictionary<string, string>> Sections;
    readonly string FilePath = string.Empty;

    public PrivateProfileStringHelper(string filePath)
    {
        FilePath = filePath;

        Sections = Load(FilePath);
    }

    public bool IsEmptySection()
    {
        if (this.Sections == null || this.Sections.Count == 0)
            return true;
        else
            return false;
    }

        
    public static Dictionary<string, Dictionary<string, string>> Load(string filePath)
    {
        var current = (string?)null;
        var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        // If FileExists reports no file, an empty result is returned instead of throwing, and
        // IsEmptySection then returns true.
        if (!filePath.FileExists())
            return result;

        foreach (var line in File.ReadLines(filePath))
        {
            var text = line.Trim();

            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                current = text.Substring(1, text.Length - 2);
                // If a header appears twice, its section starts over with a new dictionary and the
                // earlier keys are dropped.
                result[current] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            else if (!string.IsNullOrWhiteSpace(text) && current != null)
            {
                // The split happens at the first '=' only, so "a=b=c" gives key "a" and value
                // "b=c". A line with no '=' gives one part and is ignored.
                var parts = text.Split(new[] { '=' }, 2);

                if (parts.Length == 2)
                {
                    var key = parts[0].Trim();
                    var value = parts[1].Trim();
                    result[current][key] = value;
                }
            }
        }

        return result;
    }

    public void Save()
    { 
        Save(FilePath, this.Sections);
    }

    public static void Save(string filePath, Dictionary<string, Dictionary<string, string>> sections)
    {
        // Overwrites the whole file. Keys are written in dictionary order, and lines that Load
        // skipped are not kept.
        using var writer = new StreamWriter(filePath);

        foreach (var section in sections)
        {
            writer.WriteLine("[" + section.Key + "]");

            foreach (var pair in section.Value)
                writer.WriteLine(pair.Key + "=" + pair.Value);

            writer.WriteLine();
        }
    }

    public string GetValue(string section, string key, string defaultValue = "")
    {
        return GetValue(this.Sections, section, key, defaultValue);
    }

    public string GetValue(
        Dictionary<string, Dictionary<string, string>> sections,
        string section,
        string key,
        string defaultValue = "")
    {
        // If either the section or the key is missing, defaultValue is returned.
        if (sections.TryGetValue(section, out var sec) &&
            sec.TryGetValue(key, out var value))
        {
            return value;
        }

        return defaultValue;
    }

    public void SetValue(string section, string key, string value)
    {
        SetValue(this.Sections, section, key, value);
    }

    public void SetValue(
        Dictionary<string, Dictionary<string, string>> sections,
        string section,
        string key,
        string value)
    {
        // A missing section is created first, so setting a key never fails for lack of a section.
        if (!sections.TryGetValue(section, out var sec))
        {
            sec = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            sections[section] = sec;
        }

        sec[key] = value;
    }
}
