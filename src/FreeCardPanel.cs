/*
 * Shows one free card slot as available or locked by swapping sprites, and shows the pack name
 * only when the slot is available. SetNextUnlock stores the unlock time and sets the starting
 * state. Update then rechecks the backend clock every 0.1 s and redraws only when the state flips.
 * UpdateUI does nothing until Start has found the pack name container.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

public class FreeCardPanel : MonoBehaviour
{
	[SerializeField]
	private Image cardImage;

	[SerializeField]
	private Sprite availableSprite;

	[SerializeField]
	private Sprite unavailableSprite;

	private CardPackNameContainer _packNameContainer;

    public int cardIndex;
	private System.DateTime unlockTime;

	private bool _available;
	private bool _started;
	private float _updateLimiter;

	private void Start()
	{
        _packNameContainer = GetComponentInChildren<CardPackNameContainer>();

        _started = true;

		UpdateUI();
	}

	private void Update()
	{
		_updateLimiter += Time.deltaTime;

		if (_updateLimiter >= 0.1f)
		{
			_updateLimiter = 0;

			var now = Singleton<BackendManager>.instance.GetTime(true, true);

			// This is true while the unlock time is still ahead, meaning the slot should be
			// locked. The branches below change _available only when it disagrees with this.
			bool shouldBeAvailable = now.CompareTo(unlockTime) < 0;

			if (!_available && !shouldBeAvailable)
			{
				_available = true;
				UpdateUI();
			}
			else if (_available && shouldBeAvailable)
			{
				_available = false;
				UpdateUI();
			}
		}	
	}

	public void SetNextUnlock(System.DateTime unlockTime)
	{
		this.unlockTime = unlockTime;

		var now = Singleton<BackendManager>.instance.GetTime(true, true);
		_available = now.CompareTo(unlockTime) > 0;

		UpdateUI();
	}

	public void UpdateUI()
	{
		if (!_started)
		{
			return;
		}

		if (_available)
		{
			cardImage.sprite = availableSprite;
		    _packNameContainer.gameObject.SetActive(true);
        }
		else
		{
			cardImage.sprite = unavailableSprite;
            _packNameContainer.gameObject.SetActive(false);

        }
	}
}
