using UnityEngine;
using System.Collections.Generic;
using System;

//A generic dictionary for passing around Game state to View, contains arrays of values or single values
//it's set of typed and converting Get functions improves workload on xtending Game State further
public class GameStateData
{
    Dictionary<string, string[]> dict = new Dictionary<string, string[]>();

    public GameStateData()
    {
    }

    public void Add(string key, string[] values)
    {
        // Dictionary.Add throws if the key already exists. Use Set to replace a value.
        dict.Add(key, values);
    }

    public bool Contains(GameState.eVariable variable)
    {
        string key = GameState.GetVariable(variable);

        bool has = dict.ContainsKey(key);

        if (has)
        {
            // Once the key is present the dictionary is non-empty, so this returns true.
            return dict.Count > 0;
        }

        // A missing key is only a warning here. Callers are expected to check Contains before Get.
        Debug.LogWarning("GameStateData: no '" + key + "'");

        return has;
    }

    public string[] Get(GameState.eVariable variable)
    {
        string key = GameState.GetVariable(variable);
        // Throws KeyNotFoundException for a missing key, with no log.
        return dict[key];
    }

    public T[] GetArray<T>(GameState.eVariable variable)
    {
        string key = GameState.GetVariable(variable);

        if (!dict.ContainsKey(key))
        {
            Debug.LogError("GetArray<T>('" + variable + "') key was not found");//can happen quite easily when adding variable
            return null;
        }

        // Each raw string is converted separately. An empty array gives an empty result, not null.
        T[] a = new T[dict[key].Length];

        for (int i = 0; i < a.Length; i++)
        {
            a[i] = Convert<T>(dict[key][i]);
        }

        return a;
    }

    public T Get<T>(GameState.eVariable variable)
    {
        string key = GameState.GetVariable(variable);
        if (!dict.ContainsKey(key))
        {
            // The error is only logged. The lookup below still throws for a missing key. An empty
            // array also throws, since element 0 is read.
            Debug.LogError("Get<T>('" + key + "') key was not found");
        }

        return Convert<T>(dict[key][0]);
    }

    public void Set(GameState.eVariable variable, string[] rawArray)
    {
        string key = GameState.GetVariable(variable);

        // Set still inserts the key after logging, so a variable never added by the producer gets
        // created here.
        if (!dict.ContainsKey(key))
        {
            Debug.LogError("Set('" + variable + "') key was not found, can not set value");
        }

        dict[key] = rawArray;
    }

    static T Convert<T>(string val)
    {
        return Settings.Convert<T>(val);//does get formatted if settings is given
    }

    public string log
    {
        get
        {
            string logs = string.Empty;
            foreach (KeyValuePair<string, string[]> pair in dict)
            {
                // For debug output only. It builds one "key = a, b" line per entry.
                logs += pair.Key + " = " + string.Join(", ", pair.Value) + "\n";
            }
            return logs;
        }
    }
}
