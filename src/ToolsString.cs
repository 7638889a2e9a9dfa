/*
 * String utilities: positional placeholder replacement, element extraction between two markers,
 * camel casing, vowel stripping, digit removal and an hours:minutes:seconds formatter.
 */
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using System;
using System.Collections.Generic;

public class ToolsString 
{
    /// <summary>
    /// Replaces the literal "{i}" text for each argument, with no format specifiers.
    /// Format("{0}-{1}", 3, "x") gives "3-x".
    /// </summary>
    public static string Format(string template, params object[] args)
    {
        string tmp = template;
        for (int i = 0; i < args.Length; i++)
        {
            tmp = tmp.Replace("{" + i + "}", args[i].ToString());
        }
        return tmp;
    }


    /// <summary>
    /// Works like a left-to-right marker scan: each element runs from keyA through the first keyB
    /// after it, and the scan stops at the first keyA with no keyB after it.
    /// </summary>
    public static string[] GetAllElements(string input, string keyA, string keyB)
    {
        int count = GetCount(input, keyA);
        List<string> list = new List<string>();
        int tmp = 0;
        for (int i = 0; i < count; i++)
        {
            tmp = input.IndexOf(keyA, tmp); //Find element
            int end = input.IndexOf(keyB, tmp + keyA.Length); //Find end
            if (tmp != -1 && end != -1 && end > tmp)
            {
                string line = input.Substring(tmp, end + keyB.Length - tmp).Trim();
                list.Add(line);
                tmp += line.Length;
            }
            else
            {
                break;
            }
        }
        return list.ToArray();
    }


    private static int GetCount(string input, string key)
    {
        return input.Split(new string[] { key }, StringSplitOptions.None).Length - 1;
    }

    /// <summary>
    /// Only later words get an upper-case first letter, and the first word is left as is: "hello
    /// big world" gives "helloBigWorld", and "Hello world" gives "HelloWorld".
    /// </summary>
    public static string GetCamelCase(string inp)
    {
        if (inp == string.Empty) { return string.Empty; }
        if (inp.IndexOf(" ") == 0) inp = inp.Substring(1);
        string[] elements = inp.Split(' ');
        StringBuilder builder = new StringBuilder();

        for (int i = 0; i < elements.Length; i++)
        {
            string element = elements[i];
            if (element.Length > 0)
            {
                string first = element.Substring(0, 1);
                string sec = element.Substring(1, element.Length - 1);
                if (i == 0)
                {
                    builder.Append(first + sec);
                }
                else
                {
                    builder.Append(first.ToUpper() + sec);
                }

                builder.Append(" ");
            }
        }

        // Empty when the input was made only of spaces, which leaves nothing to trim.
        if (builder.Length == 0) { return string.Empty; }
        return builder.ToString().Substring(0, builder.ToString().Length - 1).Replace(" ", string.Empty);
    }
    public static string GetNoVowels(string input)
    {
        input = Regex.Replace(input, @"[aeiouAEIOU]*", string.Empty);
        // Collapses each pair of identical, same-case adjacent letters once: "balloon" becomes
        // "blln" and then "bln", while "lll" becomes "ll".
        input = Regex.Replace(input, @"([a-zA-Z])\1", "$1");
        return input;
    }

    public static string GetOnlyAlphabetical(string input)
    {
        // Removes only the digits 0 to 9, so "a1-b2" gives "a-b".
        input = Regex.Replace(input, @"[0-9]*", string.Empty);
        return input;
    }

    static public string SecondsToTimeString(float seconds)
    {
        // Hours are not wrapped at 24: 3725 gives "01:02:05", and 90000 gives "25:00:00".
        return string.Format("{0:00}:{1:00}:{2:00}", Mathf.FloorToInt(seconds / 3600), Mathf.FloorToInt((seconds / 60) % 60), Mathf.FloorToInt((seconds % 60)));
    }
}
