/*
 * Shows one shop pack and opens the purchase dialog for it. SetPack stores the pack, then sets the
 * label, art and button state from it; each later purchase of that same pack re-checks whether it
 * is sold out and disables the button if so.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card pack in the shop: its name and art; tapping it opens the purchase dialog for the pack.
/// A sold-out pack can't be tapped.
/// </summary>
public class CardPackButton : MonoBehaviour
{
    [SerializeField]
    private Text nameLabel;

    [SerializeField]
    private Image packImage;

    [SerializeField]
    private Button button;

    public PurchasePackDialog purchaseDialog;

    private Package pack;

    private void Start()
    {
        InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;
    }

    private void OnDestroy()
    {
        // Unsubscribes so the InventoryManager singleton's event stops calling this button once it
        // is destroyed.
        InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
    }

    public void OnPackagePurchased(Package package, int count)
    {
        if (package == pack)
        {
            UpdateSoldOut();
        }
    }

    public void SetPack(Package pack)
    {
        this.pack = pack;
        nameLabel.GetComponent<Localize>().SetTerm(pack.GetNameTerm());
        packImage.sprite = SpriteManager.instance.GetSprite(pack.IconName);
        UpdateSoldOut();
    }

    private void UpdateSoldOut()
    {
        button.interactable = !InventoryManager.instance.IsPackageSoldOut(pack);
    }

    public void OnClick()
    {
        // Checked here as well as through the button's interactable flag, so a tap before SetPack
        // or after a sell-out does nothing.
        if (pack == null || InventoryManager.instance.IsPackageSoldOut(pack))
        {
            return;
        }
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        purchaseDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
        purchaseDialog.SetPack(pack);
    }
}
