/*
 * Shows the sprite of the panel's teammate and picks its material. It uses greyscale when
 * IsGreyScale holds, a per-panel flash material on the HUD, and none elsewhere. SetImage reloads
 * the sprite and the download hint, then calls SetImageState, which only picks the material; each
 * subscribed event calls one of the two. Flash arms a countdown that Update feeds into the flash
 * material's _FlashAmount, taking it from 1 down to 0 over FLASH_FADE seconds.
 */
using System.IO;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class AlliedCombatantImage : MonoBehaviour
{
	private const float FLASH_FADE = 0.2f;
	private AlliedCombatantPanel owner;

	[SerializeField]
	private Image image;

	[SerializeField]
	private Text downloadText;

	[SerializeField]
	private Material greyscale;

	[SerializeField]
	private Material colorFlash;

	/// <summary>
	/// This instance of colorFlash is created on first HUD use, so each panel's flash value is set
	/// on its own copy, not on the shared asset.
	/// </summary>
	private Material colorFlashInst;

	private float flashTime;

	private bool forceGreyScale;

	private void Awake()
	{
		owner = GetComponentInParent<AlliedCombatantPanel>();
	}

	private void Start() {
		owner.OnTeammateChanged += OnTeammateChanged;
		CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOutStateChanged;
		CombatManager.instance.OnTeammateRevived += OnTeammateKnockedOutStateChanged;
		PlayerManager.instance.OnPrestige += OnPrestige;
		AttireManager.instance.OnAttireChanged += OnAttireChanged;
		BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleDownloaded;
		SetImage();
	}

	private void Update()
	{
		// The countdown advances only while the flash material is applied; while greyscale is
		// shown, flashTime holds until the flash material returns.
		if(flashTime > 0 && image.material == colorFlashInst)
		{
			flashTime = Mathf.Max(0, flashTime - Time.deltaTime);
			// Example: 0.1 s left of FLASH_FADE 0.2 gives a flash amount of 0.5.
			image.material.SetFloat("_FlashAmount", flashTime / FLASH_FADE);
		}
	}

	private void OnDestroy() {
		owner.OnTeammateChanged -= OnTeammateChanged;
		CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOutStateChanged;
		CombatManager.instance.OnTeammateRevived -= OnTeammateKnockedOutStateChanged;
		PlayerManager.instance.OnPrestige -= OnPrestige;
		AttireManager.instance.OnAttireChanged -= OnAttireChanged;
		BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleDownloaded;
	}

	public void OnTeammateChanged(IAlliedCombatant teammate) {
		SetImage();
	}

	public void OnPrestige(bool b)
	{
		SetImage();
	}

	public void OnTeammateKnockedOutStateChanged(IAlliedCombatant teammate)
	{
		if(teammate == owner.teammate)
		{
			SetImageState();
		}
	}

	public void OnAttireChanged(Attire attire, Attire.Category category)
	{
		if(owner.teammate == PlayerManager.instance.Player && category == Attire.Category.Clothing)
		{
			SetImage();
		}
	}

	public void OnAssetBundleDownloaded(string bundle)
	{
		if(owner.teammate == null)
		{
			return;
		}

		// teammates have a big image that may require a download (not just surprised sprite on player avatar)
		if(!(owner.teammate is Teammate))
		{
			return;
		}

		// Skeleton image might just be a placeholder larger image, so that the skeleton
		// can be anywhere within the source image bounds
		string skelFileName = Path.GetFileNameWithoutExtension((owner.teammate as Teammate).SkeletonName);
		
		string skeletonBundle;
		// The skeleton lookup uses the file name without extension, while the sprite lookup uses
		// SpriteName as it is. A match on either bundle refreshes the image.
		if(BackendManager.instance.fileToBundleMap.TryGetValue(skelFileName, out skeletonBundle) && (bundle == skeletonBundle))
		{
			SetImage();
		}
		else
		{
			string spriteBundle;
			if(BackendManager.instance.fileToBundleMap.TryGetValue((owner.teammate as Teammate).SpriteName, out spriteBundle) && (bundle == spriteBundle))
			{
				SetImage();
			}
		}
	}

	public void SetGreyScale(bool greyScale)
	{
		forceGreyScale = greyScale;
		SetImageState();
	}

	private void SetImage() {
		if(owner.teammate == null)
		{
			return;
		}

		Sprite sprite;

		var teammate = owner.teammate as Teammate;

		sprite = SpriteManager.instance.GetSprite(owner.teammate.SpriteName);

		// The download hint shows only for a Teammate whose sprite is not downloaded yet, or, on
		// the HUD, whose skeleton is not.
		downloadText.enabled = (teammate != null) && (!BackendManager.instance.IsAssetDownloaded(teammate.SpriteName) || ((owner.location == AlliedCombatantPanel.Location.HUD && !BackendManager.instance.IsAssetDownloaded(teammate.SkeletonName))));

		image.sprite = sprite;

		SetImageState();
	}

	public void SetImageState()
	{
		if (IsGreyScale()) {
			if (image.material != greyscale) {
				image.material = greyscale;
			}
		} else if(owner.location == AlliedCombatantPanel.Location.HUD)
		{
			if (colorFlashInst == null)
			{
				colorFlashInst = Instantiate<Material>(colorFlash);
			}
			
			if (image.material != colorFlashInst) {
				image.material = colorFlashInst;
			}
		} 
		else if (image.material == greyscale || image.material == colorFlashInst) {
			image.material = null;
		}
	}

	public bool IsGreyScale()
	{
		// Because && binds tighter than ||, the last clause reads: location is HUD or
		// TeammatesTabHired, and the teammate is non-null and knocked out.
		return forceGreyScale ||
			owner.location == AlliedCombatantPanel.Location.UnhireableGrid ||
			(owner.location == AlliedCombatantPanel.Location.TeammateDetailDialog && (owner.teammate != null && !owner.teammate.IsUnlocked())) ||
			(owner.location == AlliedCombatantPanel.Location.HUD || owner.location == AlliedCombatantPanel.Location.TeammatesTabHired) && owner.teammate != null && owner.teammate.IsKnockedOut();
	}

	public void Flash()
	{
		// A flash is armed only when none is running, so repeated calls during a flash do not
		// restart it.
		if(flashTime == 0.0f)
		{
			flashTime = FLASH_FADE;
		}
	}
}
