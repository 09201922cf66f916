/*
 * Scatters pooled copies of an element across its RectTransform area. Start creates a pool of
 * elementCount objects under a per-instance identifier. Every 0.2 s the layer then spawns whatever
 * the pool still has available, giving each copy a random scale, position, depth offset and
 * optional rotation.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class EnvironmentElementSpawningLayer : MonoBehaviour {
	[Range(0.1f, 2f)]
	public float scale = 1;
    [Tooltip("This can be used as part of placement to ensure layering that implies 3D")]
	[SerializeField]
	private float fauxZ = 0.1f;
	
	public GameObject element;
	[Range(0,25)]
	public int elementCount;
	
	[Range(0,90)]
	public float rotationRange = 0;
	public float scaleRange = 0;
	
	public string identifier;
	protected RectTransform rectTransform;

	float lastCheck;
	
	// Use this for initialization
	void Awake () {
		rectTransform = GetComponent<RectTransform>();
    }

	void Start(){
		// The instance ID suffix keeps the pools of separate layers apart even when they share an
		// element or identifier, for example "Tree-1234".
		identifier = string.Format("{0}-{1}", string.IsNullOrEmpty(identifier) ? element.name : identifier, gameObject.GetInstanceID());
		Singleton<ObjectPool>.instance.CreatePool(element, identifier, elementCount);
		
		CheckElementPopulation();
	}
	
	void Update () {
		lastCheck += Time.deltaTime;
		if(lastCheck > .2f){
			lastCheck = 0;
			CheckElementPopulation();
		}
	}

	void CheckElementPopulation(){
		// Disabled layers skip the spawn pass, including the one made from Start.
		if(!enabled){
			return;
		}
		
		int availableSpawns = Singleton<ObjectPool>.instance.AvailablePoolObjects(identifier);
		
		while(availableSpawns > 0){
			GameObject obj = Singleton<ObjectPool>.instance.Spawn(identifier);
			obj.transform.SetParent(transform, false);
			obj.transform.localScale = Vector3.one * (scale + Random.Range(-scaleRange, scaleRange));
			
			bool validProspect = false;

			int iterations = 0;
			// Choose a somewhat random starting position
			do{
				RectTransform myRect = obj.GetComponent<RectTransform>();
				Vector3 candidatePosition = new Vector3(Random.Range(-0.5f * rectTransform.rect.size.x, 0.5f * rectTransform.rect.size.x), 
													Random.Range(-0.5f * rectTransform.rect.size.y, 0.5f * rectTransform.rect.size.y), 
													0);
				// faux runs from 0 at the top edge to 1 at the bottom, and z becomes -faux *
				// fauxZ, so lower elements sit nearer the camera. Example: a height of 10 and y =
				// -2.5 give faux 0.75 and, with fauxZ 0.1, z = -0.075.
				float faux = 1 - (candidatePosition.y / rectTransform.rect.size.y + 0.5f);
				candidatePosition.Set((float)System.Math.Round(candidatePosition.x, 1), (float)System.Math.Round(candidatePosition.y, 1), faux * fauxZ * -1);

				myRect.localPosition = candidatePosition;
				validProspect = true;
				availableSpawns --;
				
				if(validProspect)
					break;
				//end do while
			} while (iterations++< 20);
			
			if(rotationRange > 0){
				// Rotation is about z only, within plus or minus rotationRange degrees.
				obj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, RandomExtensions.NormalizedValue(-rotationRange, rotationRange)));
			}
		}
	}
}
