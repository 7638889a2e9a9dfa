/*
 * Provides a coroutine that yields once per frame until the given seconds of wall-clock time,
 * measured by a Stopwatch, have passed.
 */
using System.Collections;
using System.Diagnostics;

public class ToolsCoroutine
{
    public static IEnumerator WaitForRealSeconds(float seconds)
    {
        float ms = seconds * 1000;
        System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
        watch.Start();
        while (watch.ElapsedMilliseconds < ms)
        {
            yield return null;
        }
    }
}
