/*
 * Loads sprites by name from Resources and caches them in a dictionary for the life of this
 * cross-scene singleton. Awake fills the currency and card-art fields through GetSprite.
 * SpriteForCurrency only builds an "icon-" or "card-" name for GetSprite. ReplaceTextWithIcons
 * rewrites icon tokens into quad tags that name the same icon sprites.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Sprites by name from Resources/Sprites (cached), the currency icons, and icon tokens in text.
/// </summary>
public class SpriteManager : Singleton<SpriteManager>
{
    public enum SpriteSize
    {
        Icon,
        Large
    }

    private const string SPRITE_PATH = "Sprites/";
    private static readonly Regex IconToken = new Regex(@"\{\[(\w+)_ICON\]\}");

    public Sprite cashSprite;
    public Sprite goldSprite;
    public Sprite powerSprite;
    public Sprite cashLargeSprite;
    public Sprite goldLargeSprite;
    public Sprite cardLargeSprite;
    public Sprite shardLargeSprite;
    public Sprite mysteryBoxLargeSprite;

    private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    protected override void Awake()
    {
        // base.Awake runs first so this object is registered as the instance before the loads
        // below. If it were skipped, the instance getter would have to register it instead.
        base.Awake();
        cashSprite = GetSprite("icon-coin");
        goldSprite = GetSprite("icon-gold");
        powerSprite = GetSprite("icon-power");
        cashLargeSprite = GetSprite("card-coin");
        goldLargeSprite = GetSprite("card-gold");
        cardLargeSprite = GetSprite("card-card_pack");
        shardLargeSprite = GetSprite("card-shard");
        mysteryBoxLargeSprite = GetSprite("card-mystery_box");
    }

    public Sprite GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        Sprite sprite;
        // A cached null is retried, whether from a name that failed to load before or from a
        // sprite that Unity has destroyed. A missing sprite therefore costs a Resources.Load on
        // every call.
        if (!sprites.TryGetValue(name, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(SPRITE_PATH + name);
            sprites[name] = sprite;
        }
        return sprite;
    }

    /// <summary>
    /// The icon (or card art) of a currency or item: "icon-{id}" or "card-{id}".
    /// </summary>
    public Sprite SpriteForCurrency(string currency, SpriteSize size = SpriteSize.Icon, double amount = 0)
    {
        // For example, ("gold", Large) gives "card-gold", the same name Awake loads into
        // goldLargeSprite. ("gold", Icon) gives "icon-gold".
        return GetSprite((size == SpriteSize.Large ? "card-" : "icon-") + currency);
    }

    /// <summary>
    /// Turns "{[PERK_POINT_ICON]}" style tokens into quads naming the icon sprite ("icon-perk_point").
    /// </summary>
    public void ReplaceTextWithIcons(TextWithIcons text)
    {
        if (text == null || string.IsNullOrEmpty(text.text))
        {
            return;
        }
        // Text that does not match the {[WORD_ICON]} form is left as it is.
        text.text = IconToken.Replace(text.text, m => "<quad name=icon-" + m.Groups[1].Value.ToLowerInvariant() + " />");
    }
}
