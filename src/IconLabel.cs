/*
 * Holds an icon image and a text label found among its own components and its children, sets the
 * label text, and offers a static helper that picks a best-fit font size for any text box.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconLabel : MonoBehaviour {

    public Image icon;
    public Text text;

    void Awake() {
        // These overwrite any inspector assignment with the first Image and Text found, which may
        // sit on this object itself.
        icon = GetComponentInChildren<Image>();
        text = GetComponentInChildren<Text>();
    }

	// Use this for initialization
	void Start () {
	}

    public void SetText(string textStr, bool resize=true) {
        text.text = textStr;
    }

    public static void UpdateTextboxSize(Text text) {
        var generator = new TextGenerator();
        var rect = ((RectTransform)text.rectTransform).rect.size;
        // The box is measured as if it were 50% wider, so the best-fit size is chosen for a wider
        // area than the real one.
        var textRect = new Vector2(rect.x * 1.5f, rect.y);
        var generationSettings = text.GetGenerationSettings(textRect);
        generationSettings.resizeTextForBestFit = true;
        generationSettings.resizeTextMinSize = text.resizeTextMinSize;
        generationSettings.resizeTextMaxSize = text.resizeTextMaxSize;
        generator.Populate(text.text, generationSettings);
        // The best-fit size is divided by the root canvas scale factor and rounded up, e.g. a best
        // fit of 37 at scale 2 gives ceil(18.5) = 19.
        text.fontSize = Mathf.CeilToInt(generator.fontSizeUsedForBestFit / GameController.instance.rootCanvas.scaleFactor);
    }
}
