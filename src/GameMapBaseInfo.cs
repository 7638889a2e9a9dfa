/*
 * Base type for map labels, with virtual Update, SetVisible and Destroy, plus array extensions
 * that apply each of these to every item and a Create helper that builds one item per argument
 * through a callback.
 */
using UnityEngine;

public class GameMapBaseInfo
{
    protected bool _isVisible;

    public Camera camera;
    public Canvas canvas;

    public delegate T DoCreate<T, Y>(int idx, Y argument);

    public GameMapBaseInfo()
    {

    }

    public virtual void Destroy()
    {

    }

    public virtual void Update()
    {

    }

    public virtual void SetVisible(bool isVisible)
    {
        _isVisible = isVisible;
    }
}

public static class GameMapBaseInfoExtension
{
    /// <summary>
    /// One static counter is shared by the three loops, and each loop resets it to 0 before
    /// starting.
    /// </summary>
    static int _index = 0;

    public static void Update(this GameMapBaseInfo[] items)
    {
        _index = 0;
        while (_index < items.Length)
        {
            items[_index].Update();
            _index++;
        }
    }

    public static void SetVisible(this GameMapBaseInfo[] items, bool isVisible)
    {
        _index = 0;
        while (_index < items.Length)
        {
            items[_index].SetVisible(isVisible);
            _index++;
        }
    }

    public static void Destroy(this GameMapBaseInfo[] items)
    {
        _index = 0;
        while (_index < items.Length)
        {
            items[_index].Destroy();
            _index++;
        }
    }

    /// <summary>
    /// The result has one entry per parameter, built by calling the callback with that parameter's
    /// index; an empty parameter array gives an empty result.
    /// </summary>
    public static T[] Create<T,Y>(this GameMapBaseInfo[] items, GameMapBaseInfo.DoCreate<T,Y> DoCreate, Y[] paramters)
    {
        var result = new T[paramters.Length];
        for (int i = 0; i < paramters.Length; i++)
        {
            result[i] = DoCreate(i, paramters[i]);
        }
        return result;
    }
}
