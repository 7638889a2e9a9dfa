using UnityEngine;
using System.Linq;

/*
 * Basically a sortable Key, Value pair
 * where Value is the passing of parameter
 * and Key is the sort value (sortable usage)
 * 
 * debug values can be passed as string to trace future
 * params passed on to another function
 */
public class AIParam<T>
{
    private float _sort;
    private string _debug;
    private T _value;

    /// <summary>
    /// Debug text is built only when extra arguments are passed, joined with ", "; otherwise debug
    /// stays null. Each argument's ToString is called, so a null argument throws.
    /// </summary>
    public AIParam(T value, float sort, params object[] debug)
    {
        _sort = sort;
        _value = value;

        if (debug.Length > 0)
        {
            string[] strings = debug.Select(x => x.ToString()).ToArray();
            _debug = string.Join(", ", strings);
        }
    }

    public T value { get { return _value; } }
    public float sort { get { return _sort; } }
    public string debug { get { return _debug; } }
}
