using UnityEngine;
using System.Collections;

public class SlamEffect : MonoBehaviour {
	public Vector3 slamScale = new Vector3(2.0f, 2.0f, 2.0f);
	public bool slamOnEnable = true;
	public float slamDuration = 0.3f;
	
	private Vector3 _startScale;
	
	// Use this for initialization
	void Start () {
	
	}
	
	void OnEnable() {
		// Remembers the resting scale so OnDisable can put it back if a slam is cut short.
		_startScale = transform.localScale;
		if(slamOnEnable) {
			Slam();
		}
	}
	
	void OnDisable() {
		// Uses the string form because Slam starts the routine by name; stopping by name needs a
		// name-started routine.
		StopCoroutine("SlamRoutine");
		transform.localScale = _startScale;
	}
	
	public void Slam() {
		// A slam still running is stopped and its scale put back first, so the routine below
		// reads the resting scale and never runs twice at once.
		StopCoroutine("SlamRoutine");
		transform.localScale = _startScale;
		StartCoroutine("SlamRoutine");
	}
	
	public IEnumerator SlamRoutine() {
		
		float elapsed = 0.0f;
		
		_startScale = transform.localScale;
		
		while (elapsed < slamDuration) {
			float t = elapsed / slamDuration;
			// Starts at slamScale and shrinks back to the resting scale over slamDuration.
			transform.localScale = Vector3.Lerp(slamScale, _startScale, t);
			
			elapsed += Time.deltaTime;
			
			yield return null;
		}
		
		// Sets the exact end scale, since the last frame's t stays below 1.
		transform.localScale = _startScale;
		
		yield break;
	}
}
