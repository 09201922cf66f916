/*
 * Pulses an Image's alpha in a repeating cycle. Alpha rises from 0 to _maxAlpha over the first
 * half of _glowTime, falls back over the second half, then stays 0 for _waitTime. When an
 * ImageSheen is set, the timings are read from it every frame. The cycle restarts on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class Glow : MonoBehaviour
{
	[SerializeField]
	private ImageSheen _sheen = null;

	private Image _image;
	[SerializeField][Tooltip("Ignored if there's an ImageSheen set")]
	private float _glowTime = 1.0F;
	[SerializeField][Tooltip("Ignored if there's an ImageSheen set")]
	private float _waitTime = 1.0F;
	[SerializeField][Range(0.0F, 1.0F)]
	private float _maxAlpha = 0.5F;
	private float _startTime;

	void Awake()
	{
		_image = GetComponent<Image>();
	}

	void OnEnable()
	{
		_startTime = Time.time;
	}

	void Update()
	{
		if (_sheen != null)
		{
			_glowTime = _sheen.GetSheenDuration();
			_waitTime = _sheen.interval - _glowTime;
		}

		float timeInCycle = (_glowTime + _waitTime);
		// Example: with glowTime 1, waitTime 1 and maxAlpha 0.5, t = 0.25 gives p = 0.25 and alpha
		// 0.25, while t = 1.5 gives alpha 0.
		float t = (Time.time - _startTime) % timeInCycle;

		Color c = _image.color;
		if (t <= _glowTime)
		{
			float p = t / _glowTime;
			if (p <= 0.5)
			{
				c.a = Mathf.InverseLerp(0.0F, 0.5F, p) * _maxAlpha;
			}
			else
			{
				c.a = Mathf.InverseLerp(1.0F, 0.5F, p) * _maxAlpha;
			}
		}
		else
		{
			c.a = 0.0F;
		}
		_image.color = c;
	}
}
