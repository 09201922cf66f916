/*
 * Shows a fragment count as "have/need" text plus a fill bar, and swaps its icon between the shard
 * and locked sprites. SetValue sets both numbers and ChangeValue adds to the stored numerator, and
 * both then refresh the display. AnimateSheen plays a sheen that Start attaches to the fill image,
 * so Start must run first.
 */
using System.Collections;
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class FragmentBar : MonoBehaviour
{
    private void Start()
    {
        this.sheen = this.fillImage.gameObject.AddComponent<ImageSheen>();
        this.sheen.autoSheen = false;
        this.sheen.zRotation = -90f;
        this.sheen.speed = 420f;
    }

    public void SetValue(int num, int denom)
    {
        this.numerator = num;
        this.denominator = denom;
        this.UpdateInfo(false);
    }

    public void ChangeValue(int delta)
    {
        // A negative delta lowers the count; the denominator stays as SetValue last set it.
        this.numerator += delta;
        this.UpdateInfo(true);
    }

    public void SetUnlocked(bool unlocked)
    {
        this.icon.sprite = ((!unlocked) ? this.lockedSprite : this.shardSprite);
    }

    private void UpdateInfo(bool animated = false)
    {
        if (this.fillText != null)
        {
            this.fillText.text = string.Format("{0}/{1}", StringFormatter.FormatValueString(this.numerator), StringFormatter.FormatValueString(this.denominator));
        }
        if (this.fillImage != null)
        {
            // Clamped at 1 so extra fragments still show a full bar, e.g. 12 of 10 gives 1.2,
            // which becomes 1.
            this.fillImage.fillAmount = Mathf.Min((float)this.numerator / (float)this.denominator, 1f);
        }
    }

    public IEnumerator AnimateSheen()
    {
        this.sheen.PerformSheen();
        yield return new WaitForSeconds(0.4f);
        yield break;
    }

    [SerializeField]
    private Text fillText;

    [SerializeField]
    private Image fillImage;

    [SerializeField]
    public Image icon;

    [SerializeField]
    private Sprite shardSprite;

    [SerializeField]
    private Sprite lockedSprite;

    private int numerator;

    private int denominator;

    private ImageSheen sheen;
}
