/*
 * Reads INI-style text: ReadSectionFromText collects the lines of one [section], and
 * ReadValueFromSection finds a name=value line in those lines. Header and name matches are exact
 * and case-sensitive, and lines are not trimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace privoNix
{
    class OptionFileReader
    {
        public static string[] ReadSectionFromText(string bsText, string bsSection)
        {
            bool bStarted = false;
            var section = new List<string>();

            bsSection = "[" + bsSection + "]";

            // CR characters are removed, so text with CRLF or LF line endings splits into the same
            // lines.
            foreach (var line in bsText.Replace("\r","").Split('\n'))
            {
                if (line.Length > 0) {
                    if (line == bsSection)
                    {
                        bStarted = true;
                    }
                    else if (line[0] == '[')
                    {
                        bStarted = false;
                    }
                    else if (bStarted)
                    {
                        section.Add(line);
                    }
                }
            }

            return section.ToArray();
        }
        /// <summary>
        /// The value is everything after the first '=', so "Url=a=b" gives "a=b". A missing name,
        /// an empty value and a line holding only the name all return "".
        /// </summary>
        public static string ReadValueFromSection(string[] section, string bsValueName)
        {
            foreach (var line in section)
            {
                string bsName = line.Split('=')[0];
                if (bsName == bsValueName)
                {
                    if (line.Length > bsName.Length + 1)
                    {
                        return line.Substring(bsName.Length + 1);
                    }
                    return "";
                }
            }
            return "";
        }
    }
}
