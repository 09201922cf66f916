/*
 * Keeps a static registry of UI prefabs by ID and a static pool of spare instances for each ID,
 * shared by all containers. GetContainerForPrefabID builds an empty UI object shaped after the
 * registered prefab. Activate then fills it with a pooled or new instance stretched to fit, and
 * Deactivate hides that instance and returns it to the pool. ClearStatic empties both
 * dictionaries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ReusablePrefabContainer : MonoBehaviour
{
	private static Dictionary<string, GameObject> prefabDictionary;
	
	public GameObject prefabInstance;
	private string prefabID;
	private static Dictionary<string, List<GameObject>> prefabPool = new Dictionary<string, List<GameObject>>();

	public static void ClearStatic()
	{
		prefabDictionary = null;
		prefabPool = new Dictionary<string, List<GameObject>>();
	}

	public static ReusablePrefabContainer GetContainerForPrefabID(string prefabID)
	{
		var container = new GameObject("ReusablePrefabContainer[" + prefabID + "]");
		var containerContainer = container.AddComponent<ReusablePrefabContainer>();
		var containerTransform = container.AddComponent<RectTransform>();
		container.AddComponent<CanvasRenderer>();
		containerContainer.prefabID = prefabID;
		GameObject prefab;
		// RegisterPrefab must have run at least once before this, since only it creates the
		// registry; an unknown ID leaves the container's default RectTransform.
		if(prefabDictionary.TryGetValue(prefabID, out prefab))
		{
			var prefabTransform = prefab.GetComponent<RectTransform>();

			containerTransform.CloneRectTransform(prefabTransform);
		}
		return containerContainer;
	}
	
	public static void RegisterPrefab(string prefabID, GameObject prefab)
	{
		if(prefabDictionary == null)
		{
			prefabDictionary = new Dictionary<string, GameObject>();
		}
		prefabDictionary[prefabID] = prefab;
	}
	
	public static bool HasRegisteredPrefab(string prefabID)
	{
		if(prefabDictionary == null)
		{
			return false;
		}
		return prefabDictionary.ContainsKey(prefabID);
	}
	
	public void Activate()
	{
		GameObject prefab;
		// Does nothing if an instance is already held or the ID was never registered.
		if(prefabInstance == null && prefabDictionary.TryGetValue(prefabID, out prefab))
		{
			List<GameObject> pool;
			if(!prefabPool.TryGetValue(prefabID, out pool))
			{
				prefabPool[prefabID] = pool = new List<GameObject>();
			}

			if(pool.Count > 0)
			{
				// Reuses the last pooled instance through Pop and turns it back on, and only
				// instantiates when the pool for this ID is empty.
				prefabInstance = pool.Pop(pool.Count-1);
				prefabInstance.SetActive(true);
			}
			else
			{
				prefabInstance = GameObject.Instantiate(prefab);
			}

			var prefabTransform = prefabInstance.GetComponent<RectTransform>();
			prefabTransform.SetParent(transform, false);

			// Anchors from zero to one with zero offsets stretch the instance over the whole
			// container.
			prefabTransform.offsetMax = prefabTransform.offsetMin = prefabTransform.anchorMin = Vector2.zero;
			prefabTransform.anchorMax = Vector2.one;
			prefabTransform.localScale = Vector3.one;
			prefabTransform.hideFlags = HideFlags.None;
		}
	}
	
	public void Deactivate()
	{
		if(prefabInstance != null)
		{
			List<GameObject> pool;
			if(!prefabPool.TryGetValue(prefabID, out pool))
			{
				prefabPool[prefabID] = pool = new List<GameObject>();
			}

			prefabInstance.SetActive(false);
			// While it waits in the pool, the instance is detached to the scene root and hidden
			// from the hierarchy; Activate clears that hide flag again.
			prefabInstance.transform.SetParent(null);
			prefabInstance.hideFlags = HideFlags.HideInHierarchy;
			pool.Add(prefabInstance);
			prefabInstance = null;
		}
	}
}
