/*
 * Keeps a Spine firework hidden until a prestige animation plays. It then shows and starts the
 * firework after a configurable delay, and hides it again when the animation ends. Start caches
 * whichever of the Spine animation, Spine graphic, mesh renderer and canvas renderer exist and
 * hides them at once. It then polls for the "MainGUI" scene before subscribing to the
 * GameController prestige events. Hiding first records the animation name that showing later
 * replays.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Spine.Unity;

public class PrestigeFirework : MonoBehaviour
{
    /// <summary>
    /// Seconds between the prestige animation starting and the fireworks appearing.
    /// </summary>
    [SerializeField] float delay;
    SkeletonAnimation skeletonAnim;
    SkeletonGraphic skeletonGraphic;
    MeshRenderer meshRenderer;
    CanvasRenderer canvasRenderer;

    string animationName;

    // Start is called before the first frame update
    void Start()
    {
        skeletonAnim = GetComponent<SkeletonAnimation>();
        skeletonGraphic = GetComponent<SkeletonGraphic>();
        meshRenderer = GetComponent<MeshRenderer>();
        canvasRenderer = GetComponent<CanvasRenderer>();

        DisableFireworks();

        StartCoroutine(AttachListeners());
    }


    IEnumerator AttachListeners()
    {

        bool readyToGo = false;

        // Checks twice a second until the scene is loaded; the event subscriptions are added only
        // after that, and only once.
        while (!readyToGo)
        {
            Scene UIScene = SceneManager.GetSceneByName("MainGUI");

            if (UIScene.IsValid() && UIScene.isLoaded)
            {
                readyToGo = true;
                break;
            }

            yield return new WaitForSeconds(0.5f);
        }

        GameController.instance.OnPrestigeAnimationBegin += PrestigeAnimBegan;
        GameController.instance.OnPrestigeAnimationEnd += PrestigeAnimEnded;
    }

    private void PrestigeAnimBegan()
    {
        StartCoroutine(PrestigeAnimation());
    }

    IEnumerator PrestigeAnimation()
    {
        yield return new WaitForSeconds(delay);
       
        EnableFireworks();
    }

    void PrestigeAnimEnded()
    {
        DisableFireworks();
        UnloadTextures();
    }

    void DisableFireworks()
    {
        if (skeletonAnim != null)
        {
            // The name is read before the reset so EnableFireworks can restart the same animation;
            // if both Spine components exist, the graphic's starting animation wins.
            animationName = skeletonAnim.AnimationName;
            skeletonAnim.ResetAnimation();
        }

        if (skeletonGraphic != null)
        {
            animationName = skeletonGraphic.startingAnimation;
            skeletonGraphic.ResetAnimation();
        }

        if (meshRenderer != null)
        {
            meshRenderer.enabled = false;
        }

        if(canvasRenderer != null)
        {
            canvasRenderer.SetAlpha(0);
        }
    }

    void EnableFireworks()
    {
        if (skeletonAnim != null)
        {
            skeletonAnim.ResetAndStartAnimation(animationName);
        }

        if(skeletonGraphic != null)
        {
            skeletonGraphic.ResetAndStartAnimation(animationName);
        }

        if (meshRenderer != null)
        {
            meshRenderer.enabled = true;
        }

        if (canvasRenderer != null)
        {
            canvasRenderer.SetAlpha(1);
        }
    }

    void UnloadTextures()
    {
        
    }
}
