/*
 * Imports registry data from a .reg-style text file. Import reads the file line by line; a "[key]"
 * line opens or creates the key through onCmdKey and closes the previous one, and each
 * "\"name\"=value" line that follows sets a value on the open key through onCmdValue. Only
 * HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER roots are handled, and only string and dword values are
 * written. ParseRegString removes quotes and escapes, and ParseRegDword reads hexadecimal digits.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;

namespace privoNix
{
    class RegImporter
    {
        public void Import(string bsFileName)
        {
            try
            {
                RegistryKey CurrentKey = null;

                string[] lines = File.ReadAllLines(bsFileName);

                foreach (var s in lines)
                {
                    // Empty lines, one-character lines and lines starting with anything other than
                    // '[' or '"' (such as comments or @= default values) are ignored.
                    if (s.Length > 1)
                    {
                        switch (s[0])
                        {
                            case '[':
                                if (CurrentKey != null)
                                {
                                    CurrentKey.Close();
                                }
                                CurrentKey = onCmdKey(s);
                                break;
                            case '"':
                                // Values that follow a header which gave no key are skipped until
                                // the next header.
                                if (CurrentKey != null)
                                {
                                    onCmdValue(CurrentKey, s);
                                }
                                break;
                        }
                    }
                }

                if (CurrentKey != null)
                {
                    CurrentKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns null when the line does not end in ']' or its root is not one of the two handled
        /// hives. Example: "[HKEY_CURRENT_USER\Software\A\B]" opens or creates Software under the
        /// current user, then A, then B, and returns B open for writing.
        /// </summary>
        private RegistryKey onCmdKey(string bsLine)
        {
            RegistryKey key = null;

            if (bsLine[bsLine.Length - 1] == ']')
            {
                string[] components = bsLine.Substring(1, bsLine.Length - 2).Split('\\');
                switch (components[0])
                {
                    case "HKEY_LOCAL_MACHINE":
                        key = Registry.LocalMachine.OpenSubKey(components[1], true);
                        if (key == null)
                        {
                            key = Registry.LocalMachine.CreateSubKey(components[1]);
                        }
                        break;
                    case "HKEY_CURRENT_USER":
                        key = Registry.CurrentUser.OpenSubKey(components[1], true);
                        if (key == null)
                        {
                            key = Registry.CurrentUser.CreateSubKey(components[1]);
                        }
                        break;
                }
                if (key != null)
                {
                    for (int i = 2; i < components.Length; i++)
                    {
                        RegistryKey sub = key.OpenSubKey(components[i], true);

                        if (sub == null)
                        {
                            sub = key.CreateSubKey(components[i]);
                        }

                        // Each parent is closed as soon as its child is open, so only the deepest
                        // key stays open.
                        key.Close();

                        if (sub == null)
                        {
                            return null;
                        }

                        key = sub;
                    }
                }
            }

            return key;
        }
        private void onCmdValue(RegistryKey key, string bsLine)
        {
            int iEqSignPos = bsLine.IndexOf('=');
            // The smallest quoted name, "\"a\"", is three characters long, so the '=' must be at
            // index 3 or later.
            if (iEqSignPos >= 3)
            {
                string bsValueName = ParseRegString(bsLine.Substring(0, iEqSignPos));
                string bsSrcValue = bsLine.Substring(iEqSignPos + 1);
                // A quoted value is written as REG_SZ; a "dword:" value as REG_DWORD; every other
                // form, such as hex: data, is skipped.
                if (bsSrcValue[0] == '"' && bsSrcValue[bsSrcValue.Length - 1] == '"')
                {
                    key.SetValue(bsValueName, ParseRegString(bsSrcValue), RegistryValueKind.String);
                }
                else
                {
                    if (bsSrcValue.Length >= 6)
                    {
                        if (bsSrcValue.Substring(0,6) == "dword:")
                        {
                            key.SetValue(bsValueName, ParseRegDword(bsSrcValue.Substring(6)), RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Non-hex characters are skipped and each hex digit shifts the result left by 4 bits, so
        /// "0000001a" gives 26. "ffffffff" gives -1, which has the same 32 bits.
        /// </summary>
        private int ParseRegDword(string bsSrc)
        {
            int nReturn = 0;
            string bsMakeLower = bsSrc.ToLowerInvariant();
            for (int i = 0; i < bsMakeLower.Length; i++)
            {
                char ch = bsMakeLower[i];
                if (ch >= '0' && ch <= '9')
                {
                    nReturn = (nReturn << 4) | (ch - '0');
                    continue;
                }
                if (ch >= 'a' && ch <= 'f')
                {
                    nReturn = (nReturn << 4) | (10 + (ch - 'a'));
                }
            }

            return nReturn;
        }

        /// <summary>
        /// Input that is not wrapped in quotes is returned unchanged.
        /// </summary>
        private string ParseRegString(string bsSrc)
        {
            if (bsSrc[0] == '"' && bsSrc[bsSrc.Length - 1] == '"')
            {
                StringBuilder sb = new StringBuilder();
                bsSrc = bsSrc.Substring(1, bsSrc.Length - 2);
                for (int i = 0; i < bsSrc.Length; i++)
                {
                    // \r, \n and \t become control characters; any other escaped character is kept
                    // as it is, so \\ gives \ and \" gives ". A lone backslash at the end is
                    // dropped.
                    if (bsSrc[i] == '\\')
                    {
                        i++;
                        if (i < bsSrc.Length && bsSrc[i] == 'r')
                        {
                            sb.Append('\r');
                        }
                        else if (i < bsSrc.Length && bsSrc[i] == 'n')
                        {
                            sb.Append('\n');
                        }
                        else if (i < bsSrc.Length && bsSrc[i] == 't')
                        {
                            sb.Append('\t');
                        }
                        else if (i < bsSrc.Length)
                        {
                            sb.Append(bsSrc[i]);
                        }
                    }
                    else
                    {
                        sb.Append(bsSrc[i]);
                    }
                }
                return sb.ToString();
            }
            return bsSrc;
        }
    }
}
