/*
 * Shows one perk on every PerkPanel of a detail dialog and plays the upgrade celebration.
 * ShowEpicUpgrade, which PerkFragments calls after draining its bar, reveals a child EpicElement
 * text and then a delayed copy of the star row below it. Each element hides or destroys itself
 * once its effect ends. Disabling the dialog resets both, hiding the text for reuse and destroying
 * the star copy.
 */
using System.Collections;
using UnityEngine;
using IdleEngine.Models;

public class PrestigeCardDetailDialog : MonoBehaviour {
    [SerializeField]
    private PerkPanel[] _perkPanels;
    private EpicElement _epicText;
    private EpicElement _epicStars;

    public void ShowPerk(Perk perk){
        for(int i = 0; i < _perkPanels.Length; i++){
            // Every panel gets the same perk in the Normal state, with both trailing arguments
            // null.
            _perkPanels[i].SetPerk(perk, PerkPanel.PerkState.Normal, null, null);
        }
    }

    private void OnDisable() {
        if(_epicText != null) {
            _epicText.ResetStatus();
            _epicText.gameObject.SetActive(false);
        }

        if(_epicStars != null) {
            _epicStars.ResetStatus();
            Destroy(_epicStars.gameObject);
            _epicStars = null;
        }
    }

    public void ShowEpicUpgrade() {
        StartCoroutine(EpicUpgradeRoutine());
    }

    private IEnumerator EpicUpgradeRoutine() {
        //find epic text and show it
        _epicText = GetComponentInChildren<EpicElement>(true);
        // The search includes inactive children, since the text stays hidden between upgrades; if
        // there is none, the routine ends.
        if(_epicText == null) {
            yield break;
        }

        _epicText.gameObject.SetActive(true);
        // The handler clears OnDoneBeingEpic itself, so repeated upgrades do not stack handlers on
        // the reused text.
        _epicText.OnDoneBeingEpic += delegate () {
            StartCoroutine(DelayedDisable(_epicText.gameObject, 0.6f));
            _epicText.OnDoneBeingEpic = null;
        };
        _epicText.BeEpic();

        RectTransform epicRect = _epicText.GetComponent<RectTransform>();

        //also copy star container and show that next to text
        PerkGradeStars starContainer = GetComponentInChildren<PerkGradeStars>();
        if(starContainer != null) {
            // The original is disabled while it is cloned, so the copy starts with PerkGradeStars
            // disabled and never refreshes or subscribes to events. The original is re-enabled
            // straight after.
            starContainer.enabled = false; //disable so the copy is not updated 
            GameObject starCopy = Instantiate(starContainer.gameObject);
            starContainer.enabled = true; //quickly show it again

            //set up copy
            starCopy.gameObject.SetActive(false);

            // The inactive copy is placed under the text's parent with the text's anchors. Its
            // offsets give it a 250 by 80 box, and it is then moved 100 units down.
            RectTransform starTrans = starCopy.GetComponent<RectTransform>();
            Vector2 starSize = new Vector2(250f, 80f);
            starTrans.SetParent(_epicText.transform.parent, false);
            starTrans.anchorMin = epicRect.anchorMin;
            starTrans.anchorMax = epicRect.anchorMax;
            starTrans.anchoredPosition = epicRect.anchoredPosition;
            starTrans.offsetMin = -0.5f * starSize;
            starTrans.offsetMax = 0.5f * starSize;
            starTrans.anchoredPosition += new Vector2(0, -100f);

            starCopy.gameObject.AddComponent<CanvasGroup>();
            _epicStars = starCopy.gameObject.AddComponent<EpicElement>();

            //sleep for a sec before showing
            yield return new WaitForSeconds(0.3f);
            starCopy.gameObject.SetActive(true);

            _epicStars.BeEpic();
            // Clearing _epicStars when the effect ends keeps OnDisable from destroying the copy a
            // second time; the delayed call destroys it 0.3 s later.
            _epicStars.OnDoneBeingEpic += delegate () {
                StartCoroutine(DelayedDisable(_epicStars.gameObject, 0.3f, true));
                _epicStars = null;
            };
        }

        yield break;
    }

    /// <summary>
    /// Destroys the object when asked to, otherwise only deactivates it so it can be shown again.
    /// </summary>
    private IEnumerator DelayedDisable(GameObject obj, float delay, bool destroy=false) {
        yield return new WaitForSeconds(delay);
        if(destroy) {
            Destroy(obj);
        } else {
            obj.gameObject.SetActive(false);
        }
    }
}
