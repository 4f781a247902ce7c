/*
 * Keeps two per-language word lists and builds names from them. Setting Language empties both
 * lists, records the language, and fills them from "names_" and "townNames_" files, so it must be
 * set before any name is requested. GetRandomLastName returns an entry from the names list, which
 * for ChineseSimplified may first have one character inserted, removed or replaced. GetRandomName
 * joins parts of two town-name entries, by character for ChineseSimplified and by space-separated
 * word otherwise.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class ConstantStrings
{
    /// <summary>
    /// Compared against "ChineseSimplified" to choose character-level name mixing over
    /// space-separated word mixing.
    /// </summary>
    private static string CurrentLanguage;

    public static string GetRandomLastName(bool isGenIdle = true)
    {
        string baseStr = UnityExtensions.RandomElement<string>(names, null);

        if (CurrentLanguage == "ChineseSimplified" && baseStr != null)
        {
            // Len holds the picked name's original length, so the length checks below never see an
            // edited string.
            int Len = baseStr.Length;
            // Only the values 3, 4 and 5 edit the name; any other value leaves the picked entry
            // unchanged.
            switch (UnityExtensions.ScaleVector(0, 6))
            {
                case 3:
                    if (Len <= 4)
                    {
                        string donorName = UnityExtensions.RandomElement<string>(names, null);
                        string donorChar = donorName[UnityExtensions.ScaleVector(0, donorName.Length)].ToString();
                        int insertPos = UnityExtensions.ScaleVector(1, Len + 1);
                        // A position not below the current length appends the donor character
                        // instead of inserting it.
                        if (insertPos < baseStr.Length)
                        {
                            baseStr = baseStr.Insert(insertPos, donorChar);
                        }
                        else
                        {
                            baseStr += donorChar;
                        }
                    }
                    break;
                case 4:
                    // Removes one character; only names of four or more characters are shortened.
                    if (Len >= 4)
                    {
                        int removePos = UnityExtensions.ScaleVector(1, Len - 1);
                        baseStr = baseStr.Remove(removePos, 1);
                    }
                    break;
                case 5:
                    // Overwrites one character with a character taken from another entry; only
                    // names of three or more characters qualify.
                    if (Len >= 3)
                    {
                        string donorName = UnityExtensions.RandomElement<string>(names, null);
                        char donorChar = donorName[UnityExtensions.ScaleVector(0, donorName.Length)];

                        int replacePos = UnityExtensions.ScaleVector(1, Len - 1);
                        char[] chars = baseStr.ToCharArray();
                        chars[replacePos] = donorChar;
                        baseStr = new string(chars);
                    }
                    break;
            }
        }

        return baseStr;
    }

    public static string GetRandomName()
    {
        // With no town names loaded, a fixed fallback string is returned.
        if (townNames.Count < 1)
        {
            return "无名";
        }

        string strName = "";
        if (CurrentLanguage == "ChineseSimplified")
        {
            string lastName = UnityExtensions.RandomElement<string>(townNames, null);
            string name = UnityExtensions.RandomElement<string>(townNames, null);

            // Indexing [1] is valid because LoadTownNamesFile keeps only entries of two or more
            // characters. The retry is capped at ten draws, so the two picks may still match
            // afterwards.
            if (lastName == name || lastName[1] == name[1])
            {
                for (int i = 0; i < 10; i++)
                {
                    name = UnityExtensions.RandomElement<string>(townNames, null);
                    if (lastName != name && lastName[1] != name[1])
                    {
                        break;
                    }
                }
            }

            // For example, lastName "AB" and name "CDE" give "ADE" or "BDE", depending on which
            // branch is taken.
            strName = UnityExtensions.ScaleVector(0, 2) == 1 ? $"{lastName[0]}{name.Substring(1)}" : $"{lastName[1]}{name.Substring(1)}";

        }
        else
        {
            string lastName = UnityExtensions.RandomElement<string>(townNames, null);
            string name = UnityExtensions.RandomElement<string>(townNames, null);

            if (lastName == name)
            {
                for (int i = 0; i < 10; i++)
                {
                    name = UnityExtensions.RandomElement<string>(townNames, null);
                    if (lastName != name)
                    {
                        break;
                    }
                }
            }

            // Joins what SubstringBefore takes from the first pick with what SubstringAfter takes
            // from the second, both split at a space.
            strName = UnityExtensions.SubstringBefore(lastName, ' ') + " " + UnityExtensions.SubstringAfter(name, ' ');
        }

        return strName;
    }
    public static void Clear()
    {
        names.Clear();
        townNames.Clear();
    }
    /// <summary>
    /// Write-only; clearing first keeps entries from a previous language out of the new lists.
    /// </summary>
    public static string Language
    {
        set
        {
            Clear();
            CurrentLanguage = value;

            LoadNamesFile("names_" + value);
            LoadTownNamesFile("townNames_" + value);
        }
    }
    private static void LoadNamesFile(string path)
    {
        // The same path string is tried as a resource and then as a file-system path; if both are
        // missing, a message is logged and the list is left empty.
        TextAsset yamlFile = UnityExtensions.LoadResource<TextAsset>(path, "", false);
        string fileContent = null;

        if (yamlFile != null)
        {
            fileContent = yamlFile.text;
        }
        else
        {
            // 尝试从文件系统加载
            if (!File.Exists(path))
            {
                UnityEngine.Debug.Log("no file : " + path);
                return;
            }
            fileContent = new StreamReader(path).ReadToEnd();
        }

        // Splitting on '\n' and then stripping '\r' accepts both LF and CRLF files. Blank lines
        // are skipped, but kept lines are not otherwise trimmed.
        string[] lines = fileContent.Split('\n');

        foreach (string line in lines)
        {
            if (!UnityExtensions.IsEmpty(line.Trim()))
            {
                names.Add(line.Replace("\r", ""));
            }
        }

        UnityEngine.Debug.Log(string.Format("load names : {0}", names.Count));
    }
    private static void LoadTownNamesFile(string path)
    {
        TextAsset yamlFile = UnityExtensions.LoadResource<TextAsset>(path, "", false);
        string fileContent = null;

        if (yamlFile != null)
        {
            fileContent = yamlFile.text;
        }
        else
        {
            // 尝试从文件系统加载
            if (!File.Exists(path))
            {
                UnityEngine.Debug.Log("no file : " + path);
                return;
            }
            fileContent = new StreamReader(path).ReadToEnd();
        }

        string[] lines = fileContent.Split('\n');

        foreach (string line in lines)
        {
            if (!UnityExtensions.IsEmpty(line.Trim()))
            {
                string name = line.Replace("\r", "");
                // Entries shorter than two characters are dropped because GetRandomName reads
                // index 1 of every entry.
                if (name.Length >= 2)
                {
                    townNames.Add(name);
                }
            }
        }

        UnityEngine.Debug.Log(string.Format("load town names : {0}", townNames.Count));
    }
    /// <summary>
    /// Shared by the loaders, Clear and both generators; 2048 is only the starting capacity.
    /// </summary>
    private static List<string> names = new List<string>(2048);
    private static List<string> townNames = new List<string>(2048);

    /// <summary>
    /// Forwards the flag unchanged to GetRandomLastName.
    /// </summary>
    public static string jiiijijjjijjijjiijiiiiijiiiijjjijjiijijijjijjii(bool isGenIdle = true)
    {
        return GetRandomLastName(isGenIdle);
    }
}
