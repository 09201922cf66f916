using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A guide speech bubble: a character (a large portrait or a small one beside the header), a
/// header and a message typed out letter by letter. A tap while typing shows the whole message; the
/// continue prompt shows once it is all there.
/// </summary>
public class CharacterDialog : MonoBehaviour
{
    private const float CHARACTERS_PER_SECOND = 60f;

    public Text HeaderText;
    public Text MessageText;
    public Text ContinueText;
    public Image CharacterImage;
    public Image SmallCharacterImage;
    public Sprite[] possibleSprites;

    private string fullMessage;
    private Coroutine typewriter;

    public void SetLargeCharacterImage(Sprite sprite)
    {
        CharacterImage.sprite = sprite;
        CharacterImage.gameObject.SetActive(true);
        if (SmallCharacterImage != null)
        {
            SmallCharacterImage.gameObject.SetActive(false);
        }
    }

    public void SetSmallCharacterImage(Sprite sprite)
    {
        SmallCharacterImage.sprite = sprite;
        SmallCharacterImage.gameObject.SetActive(true);
        CharacterImage.gameObject.SetActive(false);
    }

    public void TypewriterMessageText(string message)
    {
        if (typewriter != null)
        {
            StopCoroutine(typewriter);
        }
        fullMessage = message ?? string.Empty;
        typewriter = StartCoroutine(TypeMessage());
    }

    private IEnumerator TypeMessage()
    {
        ContinueText.enabled = false;
        float elapsed = 0f;
        int shown = 0;
        while (shown < fullMessage.Length)
        {
            shown = Mathf.Min(fullMessage.Length, Mathf.FloorToInt(elapsed * CHARACTERS_PER_SECOND));
            MessageText.text = fullMessage.Substring(0, shown);
            yield return null;
            elapsed += Time.deltaTime;
        }
        FinishTyping();
    }

    // Hidden mid-message, the typing stops; the message is left whole.
    private void OnDisable()
    {
        if (typewriter != null)
        {
            FinishTyping();
        }
    }

    public bool CanContinue()
    {
        return typewriter == null;
    }

    public void CancelTypewriter()
    {
        if (typewriter != null)
        {
            StopCoroutine(typewriter);
            FinishTyping();
        }
    }

    private void FinishTyping()
    {
        typewriter = null;
        MessageText.text = fullMessage;
        ContinueText.enabled = true;
    }
}
