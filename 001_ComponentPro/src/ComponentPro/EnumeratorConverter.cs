using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Turns an untyped enumerator into a typed one.
/// </summary>
internal static class EnumeratorConverter
{
    public static IEnumerator<T> Convert<T>(IEnumerator enumerator)
    {
        while (enumerator.MoveNext())
            yield return (T)enumerator.Current;
    }
}
