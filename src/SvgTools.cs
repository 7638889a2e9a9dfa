/*
 * Helpers that strip unwanted tags from SVG text, cut out tag-delimited elements and read
 * attributes as strings, opacity values, a transform matrix or a rectangle. Every scan searches
 * the raw text by position, with no XML parsing, and GetCount sets the upper bound on the number
 * of matches each loop looks for. GetVariables is the shared step behind GetTransformMatrix and
 * GetTransformRect.
 */
using System;
using System.Globalization;

using UnityEngine;

using System.Runtime;
using System.Linq;
using System.Collections.Generic;

public class SvgTools
{

    /// <summary>
    /// The identity-matrix group is removed before the bare "&lt;/g&gt;" pass; reversed, its
    /// closing tag would already be gone and the group would not be found. That first pass removes
    /// the group's content up to the first "&lt;/g&gt;" along with the tag.
    /// </summary>
    public static string RemoveUnwatnedTags(string svg)
    {
        svg = RemoveAll(svg, "<svg ", ">");
        svg = RemoveAll(svg, "<g transform=\"matrix( 1, 0, 0, 1, 0,0)", "</g>");
        svg = RemoveAll(svg, "</g>");
        svg = RemoveAll(svg, "<defs>");
        svg = RemoveAll(svg, "</defs>");
        svg = RemoveAll(svg, "<!--", "-->");
        svg = RemoveAll(svg, "<font-face ", "/>");
        svg = RemoveAll(svg, "<hkern ", "/>");
        svg = RemoveAll(svg, "<glyph ", "/>");
        svg = RemoveAll(svg, "<font ", ">");
        return svg;
    }

    /// <summary>
    /// Each element text found is removed through Split and Join, which deletes every identical
    /// copy anywhere in the string, not only the one that was found.
    /// </summary>
    public static string RemoveAll(string svg, string keyA, string keyB)
    {
        var list = GetElements(svg, keyA, keyB);
        for (int i = 0; i < list.Length; i++)
        {
            svg = string.Join(string.Empty, svg.Split(new string[] { list[i] }, StringSplitOptions.None));
        }
        return svg;
    }

    /// <summary>
    /// Each collected tag is key.Trim(), so every copy of the trimmed key is removed; a surrounding
    /// space that was part of the key is kept in the text.
    /// </summary>
    public static string RemoveAll(string svg, string key)
    {
        int count = GetCount(svg, key);
        string[] tags = new string[count];
        int offset = -1;
        for (int i = 0; i < count; i++)
        {
            offset = svg.IndexOf(key, offset + 1);
            tags[i] = svg.Substring(offset, key.Length).Trim();
        }
        for (int i = 0; i < count; i++)
        {
            svg = string.Join(string.Empty, svg.Split(new string[] { tags[i] }, StringSplitOptions.None));
        }
        return svg;
    }

    /// <summary>
    /// Scans from left to right; each element runs from keyA through the first keyB after it,
    /// trimmed. Example: "&lt;a/&gt;&lt;a/&gt;" with "&lt;a" and "/&gt;" gives ["&lt;a/&gt;",
    /// "&lt;a/&gt;"]. The scan stops at the first keyA with no keyB after it.
    /// </summary>
    public static string[] GetElements(string svg, string keyA, string keyB)
    {
        int count = GetCount(svg, keyA);
        List<string> list = new List<string>();
        int tmp = 0;
        for (int i = 0; i < count; i++)
        {
            tmp = svg.IndexOf(keyA, tmp); //Find element
            int end = svg.IndexOf(keyB, tmp + keyA.Length); //Find end
            if (tmp != -1 && end != -1 && end > tmp)
            {
                string line = svg.Substring(tmp, end + keyB.Length - tmp).Trim();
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

    /// <summary>
    /// For each keyVolume occurrence, the element starts at the last keyA before it and ends at the
    /// first keyB after it. Example: keyVolume "fill", keyA "&lt;path", keyB "/&gt;" returns a
    /// whole path tag that contains fill.
    /// </summary>
    public static string[] GetElements(string svg, string keyVolume, string keyA, string keyB)
    {
        int count = GetCount(svg, keyVolume);
        List<string> list = new List<string>();
        UnityEngine.Debug.Log("Count elements : " + count);
        int tmp = 0;
        for (int i = 0; i < count; i++)
        {

            int lastChache = svg.IndexOf(keyVolume, tmp); //Last element
            if (lastChache != -1 && svg.Length > lastChache + keyVolume.Length)
            {
                string cache = svg.Substring(tmp, lastChache - tmp);
                // The start is found only in the text between the current position and this
                // keyVolume, so an element already taken is not searched again.
                tmp += cache.LastIndexOf(keyA); //start element

                int endElement = svg.IndexOf(keyB, lastChache + keyVolume.Length); //End element
                if (tmp != -1 && endElement != -1 && endElement > tmp)
                {
                    string line = svg.Substring(tmp, endElement + keyB.Length - tmp).Trim();
                    list.Add(line);
                    tmp += line.Length;
                }
                else
                {
                    UnityEngine.Debug.Log("no no, " + lastChache + ", " + tmp + ", " + endElement + " = _" + svg.Substring(lastChache, 64) + "_ " + keyB);
                    // When no element is found, the scan skips past this keyVolume and tries the
                    // next one.
                    tmp = lastChache + keyVolume.Length;
                }
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Counts non-overlapping occurrences, one less than the number of split pieces; "a=b=c" with
    /// "=" gives 2.
    /// </summary>
    public static int GetCount(string svg, string key)
    {
        return svg.Split(new string[] { key }, StringSplitOptions.None).Length - 1;
    }
      

    /// <summary>
    /// Rounds to two decimals, so "0.756" becomes 0.76. A missing key gives 0.
    /// </summary>
    public static float GetOpacity(Dictionary<string, string> vars, string key)
    {
        if (vars.ContainsKey(key))
        {
            return Mathf.Round(float.Parse(vars[key], CultureInfo.InvariantCulture) * 100f) / 100f;
        }
        else
        {
            return 0f;
        }
    }


    /// <summary>
    /// For every "=", the key is the text from the last space before it, and the value is the text
    /// between the next pair of double quotes. ` x="1" y="2"` gives {x: "1", y: "2"}. On a
    /// duplicate key the first value is kept and the later one is only logged.
    /// </summary>
    public static Dictionary<string, string> GetVariables(string svg)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        int count = svg.Split(new string[] { "=" }, StringSplitOptions.None).Length - 1;
        int offset = 0;
        for (int i = 0; i < count; i++)
        {
            offset = svg.IndexOf("=", offset + 1);
            int tagOffset = Mathf.Max(0, svg.LastIndexOf(" ", offset));
            string key = svg.Substring(tagOffset, offset - tagOffset).Trim();
            int valueStart = svg.IndexOf("\"", offset) + 1;
            int valueEnd = svg.IndexOf("\"", valueStart + 1);
            string value = svg.Substring(valueStart, valueEnd - valueStart);
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
            else
            {
                UnityEngine.Debug.Log("SVG var alraedy colelcted: " + key);
            }
        }
        return dictionary;
    }


    public static float[] GetTransformMatrix(string svg)
    {
        var Variables = GetVariables(svg);
        if (Variables.ContainsKey("transform"))
        {
            string transform = Variables["transform"];
            // Keeps the text between the first "(" and the last ")". "matrix( 1, 0, 0, 1, 10,20)"
            // becomes " 1, 0, 0, 1, 10,20", which parses to [1, 0, 0, 1, 10, 20].
            transform = transform.Substring(transform.IndexOf("(")+1, transform.LastIndexOf(")") - transform.IndexOf("(") - 1);
            transform = transform.Trim();
            return Array.ConvertAll<string, float>(transform.Split(new string[]{","},StringSplitOptions.None),s => float.Parse(s, CultureInfo.InvariantCulture));
        }
        else
        {
            // With no transform attribute the result is an empty array, not null.
            return new float[0];
        }
    }
    public static Rect GetTransformRect(string svg)
    {
        var Variables = GetVariables(svg);
        if (Variables.ContainsKey("x") && Variables.ContainsKey("y") && Variables.ContainsKey("width") && Variables.ContainsKey("height"))
        {
            // Height is negated, so height "50" gives a Rect with height -50.
            Rect vectorMatrix = new Rect(float.Parse(Variables["x"], CultureInfo.InvariantCulture), float.Parse(Variables["y"], CultureInfo.InvariantCulture), float.Parse(Variables["width"], CultureInfo.InvariantCulture), float.Parse(Variables["height"], CultureInfo.InvariantCulture)*-1f);
            return vectorMatrix;
        }
        else
        {
            var keys = new List<string>(Variables.Keys);
            UnityEngine.Debug.Log("Does not contain x,y,width,height keys. Found keys: " + string.Join(", ", keys.ToArray()));
            // If any of the four keys is missing, all found keys are logged and a zero Rect is
            // returned.
            return new Rect();
        }
    }

}
