using UnityEngine;

/// <summary>
/// Base for card panels; subclasses override the term, grade and model methods, which default to
/// "General/NA", 0 and null.
/// </summary>
public class CardPanel : MonoBehaviour
{
    public RectTransform rectTransform { get; set; }

    protected virtual void Awake()
    {
        rectTransform = transform as RectTransform;
    }

    /// <summary>
    /// Localization term containing the card name.
    /// </summary>
    /// <returns>The card name term.</returns>
    public virtual string CardNameTerm ()
    {
        return "General/NA";
    }

    /// <summary>
    /// Localization term containing the card subtitle.
    /// </summary>
    /// <returns>The card subtitle term.</returns>
    public virtual string CardSubtitleTerm ()
    {
        return "General/NA";
    }

    public virtual void OnLocalizeCardSubtitle()
    {
    }

    public virtual int CardGrade()
    {
        return 0;
    }

    public virtual object Model()
    {
        return null;
    }
}
