/*
 * Coordinates a bottom tab bar. BottomMenu collects its BottomMenuButton children once in Awake
 * and re-raises each button click as OnTabChanged, passing whichever tab it then finds active. It
 * also lets other code open, dismiss or disable tabs. BehindPanelDeactivator listens to the
 * buttons' static animation events and hides its CanvasGroup while a menu panel is fully shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

[RequireComponent(typeof(CanvasGroup))]
public class BehindPanelDeactivator : MonoBehaviour {

    private CanvasGroup cGroup;

    void Start() {

        cGroup = GetComponent<CanvasGroup>();

        // These are static events, so they are removed again in OnDestroy; otherwise they would
        // keep calling into a destroyed object.
        BottomMenuButton.OnMenuWillAnimate += OnMenuWillAnimate;
        BottomMenuButton.OnMenuDidAnimate += OnMenuDidAnimate;
    }

    /// <summary>
    /// Alpha returns to 1 as soon as a panel starts animating out, before it uncovers this object.
    /// With OnMenuDidAnimate, this keeps the object hidden only between a finished in-animation and
    /// the next out-animation.
    /// </summary>
    void OnMenuWillAnimate(bool animateIn) {
        if(!animateIn) {
            cGroup.alpha = 1f;
        }
    }

    void OnMenuDidAnimate(bool animateIn) {
        if(animateIn) {
            cGroup.alpha = 0f;
        }
    }

    void OnDestroy() {
        BottomMenuButton.OnMenuDidAnimate -= OnMenuDidAnimate;
        BottomMenuButton.OnMenuWillAnimate -= OnMenuWillAnimate;
    }

}

public class BottomMenu : SceneSingleton<BottomMenu> {

    /// <summary>
    /// Tab values double as indexes into tabs, so the order of the child buttons must match Player,
    /// Teammates, Events, Shop. None is -1 and is not a valid index.
    /// </summary>
    public enum Tab {
        None = -1,
        Player, Teammates, Events, Shop
    }

    public enum OpenContext {
        None, HireTeammate
    }

    public event Action<Tab> OnTabChanged;

    public OpenContext CurrentOpenContext { get; protected set; }

    private BottomMenuButton[] tabs;

    protected override void Awake() {
        base.Awake();

        tabs = GetComponentsInChildren<BottomMenuButton>();
    }

    void Start () {
        for (int i = 0; i < tabs.Length; i++) {
            tabs[i].OnTabClicked += OnTabClicked;
        }
    }

    void OnDestroy() {
        for (int i = 0; i < tabs.Length; i++) {
            tabs[i].OnTabClicked -= OnTabClicked;
        }
    }

    public void ActivateTab(Tab tab, OpenContext context = OpenContext.None) {
        CurrentOpenContext = context;
        tabs[(int)tab].OnClick();
    }

    public void ClearOpenContext() {
        CurrentOpenContext = OpenContext.None;
    }

    public void OnTabClicked() {

        if (OnTabChanged != null) {
            OnTabChanged(ActiveTab());
        }
    }

    /// <summary>
    /// Returns the first tab, in child order, whose panel reports active. By default a panel still
    /// animating in counts as active and one animating out does not.
    /// </summary>
    public Tab ActiveTab(bool includeIfAnimatingIn = true, bool includeIfAnimatingOut = false) {
        for (int i = 0; i < tabs.Length; i++) {
            if (tabs[i].IsPanelActive(includeIfAnimatingIn, includeIfAnimatingOut)) {
                return (Tab)i;
            }
        }

        return Tab.None;
    }

    public void DismissTab(bool animate = true) {
        Tab activeTab = ActiveTab();

        if (activeTab == Tab.None) {
            return;
        }

        if(animate) {
            // Trigger all of the effects of clicking on it again
            ActivateTab(activeTab);
        } else {
            // The context is cleared here because this path does not go through ActivateTab, which
            // is where the animated path sets it back to None.
            CurrentOpenContext = OpenContext.None;
            // Force it to turn off and not animate
            tabs[(int)activeTab].CloseImmediately();

            OnTabClicked();
        }
    }

    public void SetTabsEnabled(bool enabled) {
        for(int i = 0; i < tabs.Length; i++) {
            tabs[i].GetComponent<Button>().interactable = enabled;
        }
    }
}
