using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

/// <summary>
/// Asks the player for local notification permission and logs the resulting state when closed.
/// </summary>
public class NotificationPromptDialog : MonoBehaviour
{
    void OnDisable()
    {
        Singleton<AnalyticsManager>.instance.TagEvent("Notification Permissions",
            new Dictionary<string, object> {
            { "Enabled", Singleton<NotificationManager>.instance.NotificationsEnabled() }
            });
    }
    
    /// <summary>
    /// Respond with YES and get local notification permission
    /// </summary>
    public void YesPressed()
    {
        Singleton<NotificationManager>.instance.RegisterForNotifications();
        SceneSingleton<DialogManager>.instance.genericDialog.SetDialogVisible(false);
    }

    /// <summary>
    /// Respond with NO and close the prompt
    /// </summary>
    public void NoPressed()
    {
        SceneSingleton<DialogManager>.instance.genericDialog.SetDialogVisible(false);
    }

}
