/*
 * Lays out copies of this object in a line along local X or Y, spaced width apart, past edgeValue
 * on the positive side and past -edgeValue on the negative side. It runs on Awake when tileOnAwake
 * is set, or when PopulateTiles is called, in edit mode too. Each copy loses its
 * EnvironmentTileReference, so copies never tile again.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentTileReference : MonoBehaviour
{
    public enum Direction
    {
        X, Y
    }

    /// <summary>
    /// The spacing between copies; the loops below only end when it is positive.
    /// </summary>
    public float width;
    public float edgeValue;
    public Direction direction;

    public bool tileOnAwake;
    public bool tileInPositiveDirection = true;
    public bool tileInNegativeDirection = true;

    public List<GameObject> doNotDelete = new List<GameObject>();

    void Awake()
    {
        if(tileOnAwake)
        {
            PopulateTiles();
        }
    }

    // Use this for initialization
    void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    public void PopulateTiles()
    {
        float start = direction == Direction.X ? transform.localPosition.x : transform.localPosition.y;

        float value = start;
        // Copies are placed until one reaches edgeValue + width: with start 0, width 2 and
        // edgeValue 4.5, copies land at 2, 4, 6 and 8.
        while(value < edgeValue + width && tileInPositiveDirection)
        {
            value += width;

            Vector3 newPosition = Vector3.zero;
            if (direction == Direction.X)
            {
                newPosition = new Vector3(value, transform.localPosition.y, transform.localPosition.z);
            }
            else if (direction == Direction.Y)
            {
                newPosition = new Vector3(transform.localPosition.x, value, transform.localPosition.z);
            }

            CreateCloneAtPosition(newPosition);
        }

        value = start;
        // This mirrors the positive loop, stopping once a copy reaches -edgeValue - width.
        while (value > -edgeValue - width && tileInNegativeDirection)
        {
            value -= width;

            Vector3 newPosition = Vector3.zero;
            if (direction == Direction.X)
            {
                newPosition = new Vector3(value, transform.localPosition.y, transform.localPosition.z);
            }
            else if (direction == Direction.Y)
            {
                newPosition = new Vector3(transform.localPosition.x, value, transform.localPosition.z);
            }

            CreateCloneAtPosition(newPosition);
        }
    }

    private void CreateCloneAtPosition(Vector3 newPosition)
    {
        // Awake runs on the clone inside Instantiate, so the flag is cleared around the call to
        // keep the clone from tiling, then restored on this object.
        bool wasTilingOnAwake = tileOnAwake;
        tileOnAwake = false;
        GameObject cloneObject = GameObject.Instantiate(gameObject);
        tileOnAwake = wasTilingOnAwake;
        // Passing false keeps the local values, and the position is then set in the parent's local
        // space.
        cloneObject.transform.SetParent(transform.parent, false);

        // Destroy is not allowed outside play mode in the editor, so DestroyImmediate is used
        // there.
        if (Application.isEditor && !Application.isPlaying)
        {
            Object.DestroyImmediate(cloneObject.GetComponent<EnvironmentTileReference>());
        }
        else
        {
            Object.Destroy(cloneObject.GetComponent<EnvironmentTileReference>());
        }

        cloneObject.transform.localPosition = newPosition;
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor.
    /// </summary>
    void Reset()
    {
        edgeValue = 4.5f;
    }
}
