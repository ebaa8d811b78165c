// Stand-in for the ElreVia IDE: a small working replacement of its IniFiles library (called members only).
using System;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.IniFiles
{
    /// <summary>
    /// An INI file: "[Section]" lines open a section, "key=value" lines fill it, lines starting
    /// with ';' or '#' are comments. Section and key names ignore case.
    /// </summary>
    public class IniFile
    {
        private readonly Dictionary<string, IniSection> m_sections = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads the file; throws when it cannot be read.</summary>
        public void Load(string stPath)
        {
            m_sections.Clear();
            IniSection section = null;
            foreach (string stRawLine in File.ReadAllLines(stPath))
            {
                string stLine = stRawLine.Trim();
                if (stLine.Length == 0 || stLine[0] == ';' || stLine[0] == '#')
                    continue;
                if (stLine[0] == '[' && stLine.EndsWith("]"))
                {
                    string stName = stLine.Substring(1, stLine.Length - 2).Trim();
                    if (!m_sections.TryGetValue(stName, out section))
                        m_sections[stName] = section = new IniSection();
                    continue;
                }
                int nEq = stLine.IndexOf('=');
                if (section != null && nEq > 0)
                    section.Entries[stLine.Substring(0, nEq).Trim()] = new IniSectionEntry(stLine.Substring(nEq + 1).Trim());
            }
        }

        /// <summary>The section of that name, or null.</summary>
        public IniSection ReadSection(string stName)
        {
            return stName != null && m_sections.TryGetValue(stName, out IniSection section) ? section : null;
        }
    }

    public class IniSection
    {
        internal Dictionary<string, IniSectionEntry> Entries { get; } = new Dictionary<string, IniSectionEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The entry of that key, or null.</summary>
        public IniSectionEntry GetSectionEntry(string stKey)
        {
            return Entries.TryGetValue(stKey, out IniSectionEntry entry) ? entry : null;
        }
    }

    public class IniSectionEntry
    {
        private readonly string m_stValue;

        internal IniSectionEntry(string stValue)
        {
            m_stValue = stValue;
        }

        public string GetValue() => m_stValue;
    }
}
