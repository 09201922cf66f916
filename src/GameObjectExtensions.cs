using System.Collections;
using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// After delay seconds, fades the object's alpha from one value to another over duration
    /// seconds: its CanvasGroup's alpha when it has one, otherwise the alpha of every
    /// CanvasRenderer in it and its children.
    /// </summary>
    public static IEnumerator FadeAlphaRoutine(this GameObject gameObject, float from, float to, float duration, float delay = 0f)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        float elapsed = 0f;
        while (elapsed < duration)
        {
            SetAlpha(gameObject, Mathf.Lerp(from, to, elapsed / duration));
            yield return null;
            elapsed += Time.deltaTime;
        }
        SetAlpha(gameObject, to);
    }

    private static void SetAlpha(GameObject gameObject, float alpha)
    {
        if (gameObject == null)
        {
            return;
        }
        CanvasGroup group = gameObject.GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.alpha = alpha;
            return;
        }
        CanvasRenderer[] renderers = gameObject.GetComponentsInChildren<CanvasRenderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetAlpha(alpha);
        }
    }
}
