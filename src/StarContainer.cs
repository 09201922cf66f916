using UnityEngine;

/// <summary>
/// A row of star objects (its children): the first count show, the rest are hidden.
/// </summary>
public class StarContainer : MonoBehaviour
{
    public void SetStarCount(int count)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i < count);
        }
    }
}
