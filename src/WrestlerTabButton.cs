/*
 * A tab button that swaps its sprite, label colour and label shadow between active and inactive
 * looks, and shows or hides its panel without animation. At Start, the first child of its parent
 * is shown active and the rest are hidden. Interactability changes come through SetInteractable,
 * which recolours the label based on whether the panel is active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WrestlerTabButton : TabButton
{

    static readonly Color ACTIVE_TEXT_COLOR = Color.white;
    /// <summary>
    /// Dark grey for an enabled tab that is not selected; the light grey below marks a
    /// non-interactable tab in either state.
    /// </summary>
    static readonly Color INACTIVE_TEXT_COLOR = new Color(0.19607843f, 0.19607843f, 0.19607843f);
    static readonly Color DISABLED_TEXT_COLOR = new Color(0.78431374f, 0.78431374f, 0.78431374f);

    [SerializeField]
    private Sprite activeSprite;

    [SerializeField]
    private Sprite inactiveSprite;

    protected Text _label;
    private Button _button;
    private Image _image;
    private Badge _badge;

    bool _started = false;

    protected override bool _clickClosesTab
    {
        get
        {
            return false;
        }
    }

    public override void Awake()
    {
        base.Awake();

        _image = GetComponent<Image>();
        _label = GetComponentInChildren<Text>();
        _badge = GetComponentInChildren<Badge>(true);
        _button = GetComponent<Button>();
    }

    // Use this for initialization
    void Start()
    {
        // Compares against the first sibling's own WrestlerTabButton, so the first tab in the
        // parent's order starts selected and has its badge cleared.
        if (transform.parent.GetChild(0).GetComponent<WrestlerTabButton>() == this)
        {
            _image.sprite = activeSprite;
            _label.color = _button.interactable ? ACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
            _label.GetComponent<Shadow>().enabled = true;
            _panel.SetActive(true);

            if (_badge != null)
            {
                _badge.RemoveBadge();
            }
        } else
        {
            _image.sprite = inactiveSprite;
            _label.color = _button.interactable ? INACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
            _label.GetComponent<Shadow>().enabled = false;
            _panel.SetActive(false);
        }

        _started = true;
    }

    private void OnEnable()
    {
        // OnEnable runs before Start on the first enable, so _started keeps it from acting then;
        // later re-enables clear the badge while this tab's panel is showing.
        if (_badge != null && _panel.activeSelf && _started)
        {
            _badge.RemoveBadge();
        }
    }

    public void SetInteractable(bool interactable)
    {
        _button.interactable = interactable;

        if (interactable)
        {
            _label.color = (_panel.activeSelf ? ACTIVE_TEXT_COLOR : INACTIVE_TEXT_COLOR);
        } else
        {
            _label.color = DISABLED_TEXT_COLOR;
        }
    }


    /// <summary>
    /// The transitions are instant: each coroutine sets the final look and then yields once or ends
    /// immediately.
    /// </summary>
    protected override IEnumerator AnimateButtonIn()
    {
        _image.sprite = activeSprite;
        _label.color = _button.interactable ? ACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
        _label.GetComponent<Shadow>().enabled = true;

        yield return null;
    }

    protected override IEnumerator AnimateButtonOut()
    {
        _image.sprite = inactiveSprite;
        _label.color = _button.interactable ? INACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
        _label.GetComponent<Shadow>().enabled = false;

        yield return null;
    }

    protected override IEnumerator AnimatePanelIn()
    {
        _panel.SetActive(true);

        yield break;
    }

    protected override IEnumerator AnimatePanelOut()
    {
        _panel.SetActive(false);

        yield break;
    }
}
