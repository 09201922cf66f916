using System.Collections.Generic;

public static class ListExtensions
{
    /// <summary>
    /// Removes the element at index (the first one by default) and returns it.
    /// </summary>
    public static T Pop<T>(this List<T> list, int index = 0)
    {
        T item = list[index];
        list.RemoveAt(index);
        return item;
    }

    public static T GetLast<T>(this List<T> list)
    {
        return list[list.Count - 1];
    }

    /// <summary>
    /// A random element, or the default value when the list is empty.
    /// </summary>
    public static T GetRandom<T>(this List<T> list)
    {
        if (list.Count == 0)
        {
            return default(T);
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
