/*
 * Wraps a value of type T with a float sort key, plus a debug string joining the extra arguments'
 * ToString() results with ", ".
 */
using UnityEngine;
using System.Linq;
public class AiParam<T>
{
    public float sort = 0;
	public string debug = string.Empty;
	public T value;

	public AiParam( T value, float sort, params object[] debug )
	{
		this.sort = sort;
        this.value = value;

        if(debug.Length > 0)
       	{
			var o = debug.Select(x => x.ToString()).ToArray();
			this.debug = string.Join(", ", o);
		}
	}
}
