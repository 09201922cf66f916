using UnityEngine;
using System.Collections;

public class Prewarmer : SceneSingleton<Prewarmer>
{
    [SerializeField] private GameObject[] objects;

    public float progress { get; private set; }

    private IEnumerator Start()
    {
        // With an empty array the loop does nothing and progress goes straight to 1.
        for (var i = 0; i < objects.Length; i++)
        {
            // Activate each object on a separate frame.
            // This hopefully spreads the cost over several frames rather than all at once.
            objects[i].SetActive(true);
            // Progress is counted before the frame wait, so with 4 objects it reads 0, 0.25, 0.5,
            // 0.75 and then 1 after the loop.
            progress = i / (float)objects.Length;
            yield return null;
            // Each object is turned off again after one frame, so only one is active at a time.
            objects[i].SetActive(false);
        }
        progress = 1;
    }
}
