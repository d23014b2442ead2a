/*
 * Reads and writes single key=value entries of an INI file by loading every line, searching them
 * with FindKey and, for a write, saving the whole file back. Section and key names match
 * regardless of case and of surrounding spaces, and values are trimmed when read. A write replaces
 * the existing line if there is one. Otherwise it inserts the key after the last non-blank line of
 * its section, or appends a new section header and key at the end of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torbetor.Update
{
    /// <summary>
    /// Function:读写ini配置文件(dat/config.ini, dat/version.ini)
    /// </summary>
    public class OperateINI
    {
        public string inipath;//ini文件路径

        public OperateINI(string INIPath)
        {
            inipath = INIPath;
        }

        /// <summary>
        /// 读取键值，节或键不存在时返回""
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!ExistINIFile())
            {
                return "";
            }
            List<string> lines = new List<string>(File.ReadAllLines(inipath));
            int index = FindKey(lines, Section, Key, out _);
            // Everything after the first '=' is the value, so the line "k=a=b" reads as "a=b".
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// 写入键值，文件、节或键不存在时创建
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = ExistINIFile() ? new List<string>(File.ReadAllLines(inipath)) : new List<string>();
            int sectionEnd;
            int index = FindKey(lines, Section, Key, out sectionEnd);
            if (index >= 0)
            {
                // The rewritten line uses the caller's Key, so the original spacing and letter
                // case of the key name are lost.
                lines[index] = Key + "=" + Value;
            }
            else
            {
                if (sectionEnd < 0)
                {
                    lines.Add("[" + Section + "]");
                    // The header is the last line, so the new key goes right after it at the end
                    // of the file.
                    sectionEnd = lines.Count;
                }
                lines.Insert(sectionEnd, Key + "=" + Value);
            }
            File.WriteAllLines(inipath, lines);
        }

        public bool ExistINIFile()
        {
            return File.Exists(inipath);
        }

        /// <summary>
        /// 查找键所在行，sectionEnd为该节最后一个键之后的行号(节不存在时为-1)
        /// </summary>
        private static int FindKey(List<string> lines, string Section, string Key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Each header switches the current section. A later header with the same name
                    // resumes it, so sectionEnd follows the last matching line of all its
                    // occurrences.
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                // Blank lines and lines outside the section leave sectionEnd alone, so a new key
                // goes before any blank lines that trail the section.
                if (!inSection || line.Length == 0)
                {
                    continue;
                }
                sectionEnd = i + 1;
                int iEqual = line.IndexOf('=');
                // iEqual > 0 skips lines that have no '=' or that start with one.
                if (iEqual > 0 && string.Equals(line.Substring(0, iEqual).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
