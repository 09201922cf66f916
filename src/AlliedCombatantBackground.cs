/*
 * Gives this panel background's Image the greyscale material when the parent AlliedCombatantPanel
 * is in the UnhireableGrid location, and clears the material otherwise. It re-checks in Start, on
 * every teammate change of the panel, and when the panel's own teammate is unlocked.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AlliedCombatantBackground : MonoBehaviour
{
	[SerializeField]
	private Material greyscale;

	private AlliedCombatantPanel owner;
	private Image image;

	private void Awake()
	{
		owner = GetComponentInParent<AlliedCombatantPanel>();
		image = GetComponent<Image>();
	}

	private void Start()
	{
		owner.OnTeammateChanged += OnTeammateChanged;
		TeammateManager.instance.OnTeammateUnlocked += OnTeammateUnlocked;
		SetImageState();
	}

	private void OnDestroy()
	{
		owner.OnTeammateChanged -= OnTeammateChanged;
		TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUnlocked;
	}

	public void OnTeammateChanged(IAlliedCombatant teammate)
	{
		SetImageState();
	}

	public void OnTeammateUnlocked(IAlliedCombatant teammate)
	{
		if (owner.teammate == teammate)
		{
			SetImageState();
		}
	}

	public void SetImageState()
	{
		if(owner.location == AlliedCombatantPanel.Location.UnhireableGrid)
		{
			// Greyscale is assigned only when not already set, but the else branch clears the
			// material on every call.
			if(image.material != greyscale)
			{
				image.material = greyscale;
			}
		}
		else
		{
			image.material = null;
		}
	}
}
