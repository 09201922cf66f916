using UnityEngine;

/// <summary>
/// Class SpotlightRotator.
/// Implements the <see cref="UnityEngine.MonoBehaviour" />
/// </summary>
/// <seealso cref="UnityEngine.MonoBehaviour" />
public class SpotlightRotator : MonoBehaviour
{

	/// <summary>
	/// State
	/// </summary>
	public enum State
	{
		/// <summary>
		/// The forward
		/// </summary>
		Forward,
		/// <summary>
		/// The resting
		/// </summary>
		Resting,
		/// <summary>
		/// The backward
		/// </summary>
		Backward
	}

	/// <summary>
	/// The starting state
	/// </summary>
	public State startingState;

	/// <summary>
	/// The start rotation percent
	/// </summary>
	[Range(0, 1)]
	public float startRotationPercent = 0.5f;

	/// <summary>
	/// From rotation
	/// </summary>
	public Vector3 fromRotation;
	/// <summary>
	/// To rotation
	/// </summary>
	public Vector3 toRotation;

	/// <summary>
	/// Length in seconds of a rotation sweep
	/// </summary>
	public float rotationDuration;

	/// <summary>
	/// Length of time in seconds that the spotlight stops and rests
	/// </summary>
	public float pauseDuration;

	/// <summary>
	/// percent of state complete
	/// </summary>
	float percent;

	/// <summary>
	/// Duration of the state
	/// </summary>
	float duration;

	/// <summary>
	/// Duration since the start of the state in seconds
	/// </summary>
	float elapsed;

	/// <summary>
	/// The state
	/// </summary>
	State _state;

	/// <summary>
	/// The last state
	/// </summary>
	State _lastState;

	#region Monobehaviour Impl
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		percent = startRotationPercent;
		this._state = startingState;
		switch (this._state)
		{
			case State.Backward:
				duration = rotationDuration;
				// Backward runs from toRotation to fromRotation, so elapsed is set from 1 -
				// percent. With percent 0.25 and a 4 s sweep, elapsed starts at 3 s.
				elapsed = (1f - percent) * duration;
				break;
			case State.Forward:
				duration = rotationDuration;
				elapsed = percent * duration;
				break;
			case State.Resting:
				duration = pauseDuration;
				elapsed = 0;
				break;
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		elapsed += Time.deltaTime;
		// A zero duration makes percent infinite or NaN, so rotationDuration and pauseDuration
		// should be above zero.
		percent = elapsed / duration;
		switch (this._state)
		{
			case State.Forward:
				// Lerp clamps, so the frame that passes 1 still draws the end angle before the
				// state changes.
				this.transform.localRotation = Quaternion.Euler(Vector3.Lerp(fromRotation, toRotation, percent));
				if (percent > 1f)
				{
					this._lastState = this._state;
					this._state = State.Resting;
					elapsed = 0f;
					duration = pauseDuration;
				}
				break;
			case State.Backward:
				this.transform.localRotation = Quaternion.Euler(Vector3.Lerp(fromRotation, toRotation, 1f - percent));
				if (percent > 1f)
				{
					this._lastState = this._state;
					this._state = State.Resting;
					elapsed = 0f;
					duration = pauseDuration;
				}
				break;
			case State.Resting:
				if (percent > 1f)
				{
					elapsed = 0f;
					duration = rotationDuration;
					// The sweep after a rest goes the other way from the last one; resting first
					// is followed by Forward.
					this._state = this._lastState == State.Forward ? State.Backward : State.Forward;
					this._lastState = State.Resting;
				}
				break;
		}
	}
	#endregion
}
