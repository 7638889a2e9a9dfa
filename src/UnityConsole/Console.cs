/*
 * Wraps Unity's Debug logging. Log formats its arguments and then turns each whitespace-free
 * "name@hex" token into bold rich text coloured by that hex. Error formats only when arguments are
 * supplied.
 */
using UnityEngine;
using System.Text.RegularExpressions;

namespace UnityConsole {
    public static class Console {

        public static void Log(string message, params object[] args) {
            // Log always runs string.Format, so literal braces must be written as {{ }} even when
            // no arguments are passed.
            message = string.Format(message, args);

            MatchCollection matches = new Regex("(\\S*@\\S*)", RegexOptions.IgnoreCase).Matches(message);
            foreach (Match match in matches) {
                foreach (Capture capture in match.Captures) {
                    string var = capture.Value;
                    // "player@ff0000" becomes "<color=#ff0000><b>player</b></color>". A token with
                    // two '@' splits into three parts and is left unchanged.
                    string[] nameTagArr = var.Split(new string[] { "@" }, System.StringSplitOptions.None);
                    if (nameTagArr.Length == 2) {
                        string coloredTag = string.Format("<color=#{0}><b>{1}</b></color>", nameTagArr[1], nameTagArr[0]);
                        // Replace changes every copy of the token in the message at once.
                        message = message.Replace(var, coloredTag);
                    }
                }
            }

            Debug.Log(message);
        }

        public static void Error(string message, params object[] args) {
            if (args != null && args.Length > 0) {
                message = string.Format(message, args);
            }
            Debug.LogError(message);
        }
    }
}
