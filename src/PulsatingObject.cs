using UnityEngine;

/// <summary>
/// Gently grows and shrinks its object while pulsing; stopping puts it back to its size.
/// </summary>
public class PulsatingObject : MonoBehaviour
{
    [SerializeField]
    private float amplitude = 0.08f;

    [SerializeField]
    private float period = 1f;

    private Vector3 restScale;
    private float startTime;

    public bool Pulsing { get; private set; }

    private void Awake()
    {
        restScale = transform.localScale;
    }

    public void StartPulsing()
    {
        Pulsing = true;
        startTime = Time.time;
    }

    public void StopPulsing()
    {
        Pulsing = false;
        transform.localScale = restScale;
    }

    private void Update()
    {
        if (Pulsing)
        {
            float phase = (Time.time - startTime) / period * 2f * Mathf.PI;
            transform.localScale = restScale * (1f + amplitude * Mathf.Sin(phase));
        }
    }
}
