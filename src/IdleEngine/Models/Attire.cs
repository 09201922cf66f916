using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Models
{
    /// <summary>
    /// A wearable item for the player's wrestler; worn, it runs its boost.
    /// </summary>
    public class Attire
    {
        // The first AttireManager.ATTIRE_CATEGORY_COUNT values are the wardrobe's categories.
        public enum Category
        {
            Skin,
            Head,
            Body,
            FX,
            Clothing,
        }

        public enum UnlockMethod
        {
            Default,    // owned from the start
            Record,     // record recordId reaches recordAmount (loot drops set it)
            Currency,   // lifetime amount of currency recordId reaches recordAmount
            Purchase,   // bought for recordAmount of currency recordId
        }

        public string identifier;
        public Category category;
        public string spriteName;
        public string attachment;
        public Boost boost;
        public UnlockMethod unlockMethod;
        public string recordId;
        public double recordAmount;

        public Attire(Category category)
        {
            this.category = category;
        }

        public Sprite sprite
        {
            get { return string.IsNullOrEmpty(spriteName) ? null : SpriteManager.instance.GetSprite(spriteName); }
        }

        public bool unlocked
        {
            get
            {
                switch (unlockMethod)
                {
                    case UnlockMethod.Record:
                        return AchievementManager.instance.GetRecord(recordId) >= recordAmount;
                    case UnlockMethod.Currency:
                        return InventoryManager.instance.LifetimeInventoryOfItem(recordId) >= recordAmount;
                    case UnlockMethod.Purchase:
                        // AttirePanel's buy button bumps the record named after the attire.
                        return AchievementManager.instance.GetRecord(identifier) >= 1;
                    default:
                        return true;
                }
            }
        }

        public string GetNameTerm()
        {
            return "Config/Attire/Name/" + identifier;
        }

        public string GetDescriptionTerm()
        {
            return "Config/Attire/Description/" + identifier;
        }

        public string Description()
        {
            return BoostManager.instance.GetBoostDescription(boost);
        }

        /// <summary>
        /// How to unlock it, from the term Config/Attire/Unlock/&lt;method&gt; with {[AMOUNT]} and
        /// {[CURRENCY]} filled in.
        /// </summary>
        public string UnlockDescription()
        {
            string term = "Config/Attire/Unlock/" + unlockMethod;
            string text = LocalizationManager.GetTermTranslation(term) ?? term;
            string currency = LocalizationManager.GetTermTranslation("General/Currency/" + recordId) ?? recordId;
            return text.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(recordAmount)).Replace("{[CURRENCY]}", currency);
        }
    }
}
