using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device back button: open screens push their close action, and back runs the newest one
/// (removing it first unless autoRemove is off). With nothing pushed, OnEmptyStackBackButtonPressed
/// fires.
/// </summary>
public class BackButtonManager : Singleton<BackButtonManager>
{
    public event Action OnEmptyStackBackButtonPressed;

    public bool backButtonEnabled = true;
    public bool autoRemove = true;

    private readonly List<Action> actions = new List<Action>();

    public void PushAction(Action action)
    {
        actions.Add(action);
    }

    /// <summary>
    /// Removes the newest push of this action, wherever it is in the stack.
    /// </summary>
    public void PopAction(Action action)
    {
        int index = actions.LastIndexOf(action);
        if (index >= 0)
        {
            actions.RemoveAt(index);
        }
    }

    // The device back key (Escape), read each frame.
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonPressed();
        }
    }

    public void BackButtonPressed()
    {
        if (!backButtonEnabled)
        {
            return;
        }

        if (actions.Count == 0)
        {
            if (OnEmptyStackBackButtonPressed != null)
            {
                OnEmptyStackBackButtonPressed();
            }
            return;
        }

        Action top = actions[actions.Count - 1];
        if (autoRemove)
        {
            actions.RemoveAt(actions.Count - 1);
        }
        top();
    }
}
