/*
 * Runs a three-step ratings prompt inside a GenericDialog. Each enable starts on the
 * are-you-enjoying step, where Yes moves to the review step and No moves to the feedback step. On
 * the review step Yes calls SendToSystemRating and No just closes; on the feedback step Yes calls
 * EmailSupportFeedback and No just closes. Each of these four endings tags an analytics event with
 * the result and whether the player said they enjoy the game.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

public class RatingsPrompt : MonoBehaviour
{
    private void Awake()
    {
        this._dialog = base.GetComponentInParent<GenericDialog>();
    }

    private void OnEnable()
    {
        this.SetState(this._areYouEnjoying);
    }

    /// <summary>
    /// Hides all three step objects, then shows the given one and loads its button terms, so the
    /// button labels always follow the visible step.
    /// </summary>
    private void SetState(RatingsPrompt.DialogState state)
    {
        this._areYouEnjoying.gameObject.SetActive(false);
        this._reviewGame.gameObject.SetActive(false);
        this._leaveFeedback.gameObject.SetActive(false);
        state.gameObject.SetActive(true);
        this._noButtonText.SetTerm(state.noButtonTerm, null);
        this._yesButtonText.SetTerm(state.yesButtonTerm, null);
    }

    public void OnNoClicked()
    {
        // The current step is read back from which object is active, checked in order; if none is
        // active, the click does nothing.
        if (this._areYouEnjoying.IsShowing())
        {
            this.SetState(this._leaveFeedback);
        }
        else if (this._reviewGame.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed", new Dictionary<string, object>
            {
                {
                    "Result",
                    "Declined"
                },
                {
                    "Enjoying Game",
                    "True"
                }
            }, 0L);
            this._dialog.SetDialogVisible(false);
        }
        else if (this._leaveFeedback.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed", new Dictionary<string, object>
            {
                {
                    "Result",
                    "Declined"
                },
                {
                    "Enjoying Game",
                    "False"
                }
            }, 0L);
            this._dialog.SetDialogVisible(false);
        }
    }

    public void OnYesClicked()
    {
        if (this._areYouEnjoying.IsShowing())
        {
            this.SetState(this._reviewGame);
        }
        else if (this._reviewGame.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed", new Dictionary<string, object>
            {
                {
                    "Result",
                    "Took Action"
                },
                {
                    "Enjoying Game",
                    "True"
                }
            }, 0L);
            // The event is tagged before the rating request is made and the dialog is hidden.
            SceneSingleton<RatingsPromptManager>.instance.SendToSystemRating();
            this._dialog.SetDialogVisible(false);
        }
        else if (this._leaveFeedback.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed", new Dictionary<string, object>
            {
                {
                    "Result",
                    "Took Action"
                },
                {
                    "Enjoying Game",
                    "False"
                }
            }, 0L);
            SceneSingleton<RatingsPromptManager>.instance.EmailSupportFeedback();
            this._dialog.SetDialogVisible(false);
        }
    }

    [SerializeField]
    private Localize _noButtonText;

    [SerializeField]
    private Localize _yesButtonText;

    [SerializeField]
    private RatingsPrompt.DialogState _areYouEnjoying;

    [SerializeField]
    private RatingsPrompt.DialogState _reviewGame;

    [SerializeField]
    private RatingsPrompt.DialogState _leaveFeedback;

    private GenericDialog _dialog;

    [Serializable]
    public struct DialogState
    {
        public bool IsShowing()
        {
            // activeSelf ignores parent activity, so a step counts as showing even while the
            // dialog itself is hidden.
            return this.gameObject.activeSelf;
        }

        public GameObject gameObject;

        [TermsPopup]
        public string noButtonTerm;

        [TermsPopup]
        public string yesButtonTerm;
    }
}
