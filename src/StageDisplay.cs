/*
 * Shows a strip of stage nodes around the current stage, and slides the whole strip away while a
 * boss is up. OpponentManager's opponent-changed event drives the hide and show tweens. When the
 * stage has risen, that event also triggers a rotation that moves every node one slot.
 * currentIndex records that rotation, and UpdateTextAndImages uses it to map stages onto nodes.
 * prevStage is refreshed after every change so that increases can be detected, while prestige only
 * refreshes labels and sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using IdleEngine.Modules;

//=============================================================================
// StageDisplay
//
// Keeps track of the displayed nodes and handles transitions between views.
//=============================================================================
public class StageDisplay : MonoBehaviour
{
    public const float        animationTime      = 0.2f;

    [SerializeField]
    private List<Image>       nodes;
    [SerializeField]
    private Sprite            normalBorder;
    [SerializeField]
    private Sprite            encounterBorder;

    [SerializeField]
    private Sprite[]          backgrounds;

    /// <summary>
    /// Rotation offset into nodes, decremented with wraparound by each RotateNodes call.
    /// </summary>
    private int               currentIndex;
    private int               prevStage;


    //-------------------------------------------------------------------------
	private void Start()
	{
        // Recorded before the first OnOpponentChanged call, so that call sees no stage increase.
        prevStage = OpponentManager.instance.Stage;
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        OnOpponentChanged(OpponentManager.instance.CurrentOpponent);
        UpdateTextAndImages();

        // Applies the boss state immediately rather than waiting for any slide-out tween started
        // above.
        gameObject.SetActive(!OpponentManager.instance.CurrentOpponent.IsBoss);
        PlayerManager.instance.OnPrestige += OnPrestige;
	}


	//-------------------------------------------------------------------------
	private void OnDestroy()
	{
        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
        PlayerManager.instance.OnPrestige -= OnPrestige;
    }


    //-------------------------------------------------------------------------
    public void OnPrestige(bool reset)
    {
        UpdateTextAndImages();
    }


    //-------------------------------------------------------------------------
    public void OnOpponentChanged(IdleEngine.Models.Opponent opponent)
    {
        RectTransform rect = transform as RectTransform;

        if (opponent.IsBoss)
        {
            // Slides up by its own height, then resets the position to 0 and deactivates, so the
            // next show starts from a known spot.
            Go.to(rect, animationTime, new GoTweenConfig().anchoredPosition(new Vector2(rect.anchoredPosition.x, rect.rect.height)).onComplete(delegate(AbstractGoTween tween)
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 0f);
                gameObject.SetActive(false);
            }));
        }
        else if(!gameObject.activeInHierarchy)
        {
            // Captured now because prevStage is overwritten at the end of this method, while the
            // delegate only runs after the slide-in.
            bool rotate = OpponentManager.instance.Stage > prevStage;
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.rect.height);
            gameObject.SetActive(true);
        
            // Waits animationTime before sliding down to 0, so the full show takes 0.4 seconds.
            Go.to(rect, animationTime, new GoTweenConfig().setDelay(animationTime).anchoredPosition(new Vector2(rect.anchoredPosition.x, 0f)).onComplete(delegate(AbstractGoTween t)
            {
                if(rotate)
                {
                    RotateNodes();
                }
            }));
        }
        else
        {
            if(GuideManager.instance.HasGuideFinished() == false)
            {
                // Force an update when stage increases during guide.
                bool stageIncreased = OpponentManager.instance.Stage > prevStage;
                if(stageIncreased)
                {
                    UpdateTextAndImages();
                }
            }
        }

        prevStage = OpponentManager.instance.Stage;
    }


    //-------------------------------------------------------------------------
    private void RotateNodes()
    {
        GoTweenFlow  flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        // Example with five nodes and currentIndex 0: node 2 is the newest. Nodes 0, 1, 3 and 4
        // tween over 0.5 seconds to the layouts of nodes 1, 2, 4 and 0. Node 2 jumps to node 3's
        // layout, and currentIndex becomes 4.
        int newestIndex = (currentIndex + 2) % nodes.Count;

        for(int i = 0; i < nodes.Count; ++i)
        {
            if(i == newestIndex)
            {
                continue;
            }

            RectTransform targetRect = nodes[(i + 1) % nodes.Count].rectTransform;

            // Target values are read as each tween is built, so the snap of the newest node
            // further down does not change them.
            flow.insert(0, new GoTween(nodes[i].rectTransform, 0.5f, new GoTweenConfig().anchoredPosition(targetRect.anchoredPosition)));
            flow.insert(0, new GoTween(nodes[i].rectTransform, 0.5f, new GoTweenConfig().scale(targetRect.localScale)));
            flow.insert(0, new GoTween(nodes[i].rectTransform, 0.5f, new GoTweenConfig().anchorMin(targetRect.anchorMin)));            
            flow.insert(0, new GoTween(nodes[i].rectTransform, 0.5f, new GoTweenConfig().anchorMax(targetRect.anchorMax)));            
        }

        flow.play();

        {
            // Immediately update the newest node before the animations finish to ensure the position and scale are updated when they are visible.
            RectTransform       newRectTransform = nodes[newestIndex].rectTransform;
            RectTransform       sourceRect = nodes[(currentIndex + 3) % nodes.Count].rectTransform;

            newRectTransform.anchoredPosition = sourceRect.anchoredPosition;
            newRectTransform.localScale = sourceRect.localScale;
            newRectTransform.anchorMin = sourceRect.anchorMin;
            newRectTransform.anchorMax = sourceRect.anchorMax;
        }

        // Steps back one slot, wrapping from 0 to the last node.
        currentIndex--;
        if(currentIndex < 0)
        {
            currentIndex = nodes.Count - 1;
        }

        UpdateTextAndImages();
    }


    //-------------------------------------------------------------------------
    private void UpdateTextAndImages()
    {
        // Zero-based colour batch of the current stage; with 5 batches, stage 6 is batch 0.
        int   stageBatchCurrent    = (OpponentManager.instance.Stage - 1) % ConfigManager.instance.EnvironmentBatchCount;

        for (int i = 0; i < nodes.Count; i++)
        {
            // The slot offset wraps at 5, so nodes is expected to hold five images. With
            // currentIndex 0 and stage 3, i from 0 to 4 labels nodes 3, 4, 0, 1, 2 with stages 5,
            // 4, 3, 2, 1.
            int   nodeIndex = (currentIndex + 3 + i) % 5;
            int   nodeStage = Mathf.Max(0, OpponentManager.instance.Stage + 2 - i);

            nodes[nodeIndex].GetComponentInChildren<Text>().text = nodeStage.ToString();

            // If empty, fade-out the block.
            CanvasGroup  canvasGroup = nodes[nodeIndex].GetComponent<CanvasGroup>();
            // Stages below 1, which occur near the start, and stages beyond MaxStage are faded out
            // through the CanvasGroup but still get a label.
            if(nodeStage <= 0 || nodeStage > ConfigManager.instance.MaxStage)
            {
                if(canvasGroup != null)
                {
                    canvasGroup.alpha = 0f;
                }
            }
            else
            {
                if(canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
            }

            Image     nodeImage = nodes[nodeIndex];

            // Update the background colour depending on the colour batch.
            int       stageBatch = (nodeStage - 1) % ConfigManager.instance.EnvironmentBatchCount;

            // Batch numbers wrap, so an earlier stage with a higher batch number belongs to the
            // previous batch. Example with 5 batches at stage 6: node stage 5 is in batch 4, which
            // is above the current batch 0, so it gets PreviousColorIndex.
            if(nodeStage < OpponentManager.instance.Stage && stageBatch > stageBatchCurrent)
            {
                // Previous batch.
                nodeImage.sprite = backgrounds[EnvironmentManager.instance.PreviousColorIndex];
            }
            else if(nodeStage > OpponentManager.instance.Stage && stageBatch < stageBatchCurrent)
            {
                // Next batch.
                nodeImage.sprite = backgrounds[EnvironmentManager.instance.NextColorIndex];
            }
            else
            {
                // Current batch.
                nodeImage.sprite = backgrounds[EnvironmentManager.instance.CurrentColorIndex];
            }

            Image     borderImage = null;
            // The first child Image that is not the node itself is used as the border. Every node
            // needs one, because the border is used below without a null check.
            Image[]   childImages = nodeImage.GetComponentsInChildren<Image>();
            for (int j = 0; j < childImages.Length; j++)
            {
                if(childImages[j] == nodeImage)
                {
                    continue;
                }
                borderImage = childImages[j];
                break;
            }
            
            if (OpponentManager.instance.DoesStageHaveEncounter(nodeStage))
            {
                borderImage.sprite = encounterBorder;
            }
            else
            {
                borderImage.sprite = normalBorder;
            }
        }
    }
}
