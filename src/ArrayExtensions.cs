using UnityEngine;


public static class ArrayExtensions
{
    /// <summary>
    /// Returns a random element from an array
    /// </summary>
    public static T Random<T>(this T[] array)
    {
        // Integer Range excludes the maximum, so every index is valid; an empty array throws.
        return array[UnityEngine.Random.Range(0, array.Length)];
    }
}
