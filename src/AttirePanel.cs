/*
 * Shows one attire as a card with its sprite, bonus text, lock state and, for locked items, a
 * purchase button or a progress bar. SetAttire fills the card and refreshes the lock state; the
 * enable-time refresh and the click handlers all read the attire it stores.
 * SetAttireForPresentation is a display-only variant that hides the border and disables the card
 * button. From Start until OnDestroy the panel listens to the attire manager's change event and
 * moves the gold border onto whichever attire becomes selected in its category.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;

[RequireComponent(typeof(Button))]
public class AttirePanel : CardPanel {
    [SerializeField]
    Image _image;

    Button _button;

    [SerializeField]
    Text unlockText;
    [SerializeField]
    Text bonusText;

    Attire _attire;

    [SerializeField]
    Image _borderImage;
    [SerializeField]
    Image _backgroundImage;

    [SerializeField]
    Sprite goldBorder;
    [SerializeField]
    Sprite lockedBackground;

    [SerializeField]
    Button buyButton;
    [SerializeField]
    Image buyButtonIcon;

    [SerializeField]
    GameObject progressContainer;
    [SerializeField]
    Image progressFill;

    static readonly Color LOCKED_COLOR = Color.white;
    static readonly Color UNLOCKED_COLOR = Color.green;

    /// <summary>
    /// Raised at the end of SetAttire with the attire just shown; it may be null when nothing is
    /// listening.
    /// </summary>
    public Action<Attire> OnAttireSet;

    protected override void Awake() {
        base.Awake();

        _button = GetComponent<Button>();
    }

    // Use this for initialization
    void Start () {
        AttireManager.instance.OnAttireChanged += OnAttireChanged;
    }

    void OnDestroy() {
        AttireManager.instance.OnAttireChanged -= OnAttireChanged;   
    }
	
    /// <summary>
    /// Refreshes lock, purchase and progress state whenever the panel becomes visible, so these
    /// reflect the current inventory and records; it is skipped until an attire has been set.
    /// </summary>
    void OnEnable() {
        if (this._attire != null) {
            CheckLock();
        }
    }

    public override object Model() {
        return this._attire;
    }

    public override string CardNameTerm() {
        return this._attire.GetNameTerm();
    }

    public override string CardSubtitleTerm() {
        return this._attire.GetDescriptionTerm();
    }
    
    /// <summary>
    /// Unlike SetAttire, this skips CheckLock, so unlock text, buy button and progress are left as
    /// they are, and the bonus text is left unchanged when the attire has no boost.
    /// </summary>
    public void SetAttireForPresentation(Attire attire) {
        _attire = attire;

        _image.sprite = attire.sprite;

        _borderImage.gameObject.SetActive(false);
        _button.interactable = false;

        if (_attire.boost != null) {
            bonusText.text = _attire.Description();
            bonusText.color = UNLOCKED_COLOR;
        }
    }

    public void SetAttire(Attire attire) {
        _attire = attire;

        _image.sprite = attire.sprite;
        bonusText.text = _attire.boost != null ? _attire.Description() : string.Empty;
  
        CheckLock();

        Attire selectedAttire = AttireManager.instance.GetSelectedAttire(_attire.category);
        // Reference comparison: the gold border appears only when this exact attire is the one
        // selected for its category, and a null override falls back to the image's own sprite.
        _borderImage.overrideSprite = selectedAttire == attire ? goldBorder : null;

        if (OnAttireSet != null) {
            OnAttireSet(attire);
        }
    }

    private void CheckLock() {
        if (_attire.unlocked) {
            _button.interactable = true;

            progressContainer.SetActive(false);
            buyButton.gameObject.SetActive(false);

            _backgroundImage.overrideSprite = null;
            unlockText.text = string.Empty;
            bonusText.color = UNLOCKED_COLOR;
        } else {
            _button.interactable = false;

            _backgroundImage.overrideSprite = lockedBackground;
            unlockText.text = _attire.UnlockDescription();

            unlockText.color = LOCKED_COLOR;
            bonusText.color = LOCKED_COLOR;

            if (_attire.unlockMethod == Attire.UnlockMethod.Purchase) {
                buyButton.gameObject.SetActive(true);
                // The buy button shows for every locked purchasable attire but is enabled only
                // when the held amount of recordId reaches recordAmount, e.g. 120 held against a
                // price of 150 leaves it disabled.
                buyButton.interactable = InventoryManager.instance.InventoryOfItem(_attire.recordId, true) >= _attire.recordAmount;
                buyButton.GetComponentInChildren<Text>().text = StringFormatter.FormatValueString(_attire.recordAmount);
                buyButtonIcon.sprite = SpriteManager.instance.SpriteForCurrency(_attire.recordId, SpriteManager.SpriteSize.Icon);
            } else {
                buyButton.gameObject.SetActive(false);
            }

            if (_attire.unlockMethod == Attire.UnlockMethod.Record) {
                progressContainer.SetActive(true);
                // Progress is the current record divided by recordAmount, cast to float;
                // Image.fillAmount clamps the value to 0..1, so passing the target shows a full
                // bar.
                progressFill.fillAmount = (float)(AchievementManager.instance.GetRecord(_attire.recordId) / _attire.recordAmount);
            } else if (_attire.unlockMethod == Attire.UnlockMethod.Currency) {
                progressContainer.SetActive(true);
                // Currency unlocks read LifetimeInventoryOfItem here, not the InventoryOfItem
                // balance that the purchase check uses.
                progressFill.fillAmount = (float)(InventoryManager.instance.LifetimeInventoryOfItem(_attire.recordId) / _attire.recordAmount);
            } else {
                progressContainer.SetActive(false);
            }
        }
    }

    public void OnClick() {
        Singleton<AudioManager>.instance.PlaySound(
            Singleton<AudioManager>.instance.menuTap,
            128);
        // Tapping the attire already selected in this category removes it; tapping any other
        // attire selects it.
        if (AttireManager.instance.GetSelectedAttire(_attire.category) == _attire) {
            AttireManager.instance.RemoveAttire(_attire.category);
        } else {
            AttireManager.instance.SetAttire(_attire);
        }

        

    }

    /// <summary>
    /// Deducts the price from the recordId item, adds 1 to the record under the attire's own
    /// identifier, then re-runs SetAttire so the lock state, buttons and border are refreshed.
    /// </summary>
    public void BuyButtonClicked() {
        InventoryManager.instance.ChangeInventory(_attire.recordId, -_attire.recordAmount);
        AchievementManager.instance.UpdateRecord(_attire.identifier, 1);

        SetAttire(_attire);
    }

    /// <summary>
    /// Changes in other categories are ignored; in its own category the gold border is switched on
    /// only when the newly selected attire is this one, and cleared otherwise.
    /// </summary>
    public void OnAttireChanged(Attire attire, Attire.Category category) {
        if (_attire.category == category) {
            _borderImage.overrideSprite = _attire == attire ? goldBorder : null;
        }
    }
}
