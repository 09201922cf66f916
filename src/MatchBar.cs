/*
 * Shows the current match number out of the matches per stage, both as text and as bar fill. The
 * display is refreshed once at Start and again on each opponent change.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class MatchBar : MonoBehaviour
{
	[SerializeField] Text _text;
	Image _image;

	void Awake()
	{
		_image = GetComponent<Image>();
	}

	void Start()
	{
		OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
		OnOpponentChanged(OpponentManager.instance.CurrentOpponent);
	}

	void OnDestroy()
	{
		OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
	}

	public void OnOpponentChanged(Opponent opponent)
	{
		_text.text = string.Format("{0}/{1}", OpponentManager.instance.Match, ConfigManager.instance.MatchesPerStage);
		// Match 3 of 10 gives the text 3/10 and a fill of 0.3.
		_image.fillAmount = (float) OpponentManager.instance.Match / ConfigManager.instance.MatchesPerStage;
	}
}
