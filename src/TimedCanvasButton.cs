using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The live event icon on the game screen: shows while there is an event to play or collect,
/// with the time it has left, and opens the event's dialog when tapped. The live events guide
/// finds it under "TimedCanvasIcon".
/// </summary>
public class TimedCanvasButton : MonoBehaviour
{
    [SerializeField]
    private GameObject content;

    [SerializeField]
    private Text timerText;

    public LiveEvent currentEvent { get; private set; }

    private int shownSeconds = -1;

    private void Start()
    {
        GuideManager.instance.SetComponentForKey("TimedCanvasIcon", this, true);
    }

    private void OnDestroy()
    {
        GuideManager.instance.RemoveComponentForKey("TimedCanvasIcon");
    }

    private void Update()
    {
        LiveEventsManager events = LiveEventsManager.instance;
        currentEvent = events.initialized && events.LiveEventsUnlocked() ? events.MostRelevantEvent() : null;
        content.SetActive(currentEvent != null);
        if (currentEvent == null)
        {
            return;
        }

        int seconds = Mathf.Max(0, (int)currentEvent.end.Subtract(BackendManager.instance.GetTime(true, true)).TotalSeconds);
        if (seconds != shownSeconds)
        {
            shownSeconds = seconds;
            timerText.text = StringFormatter.TimeStringForSeconds(seconds, true);
        }
    }

    public void OnClick()
    {
        if (currentEvent != null)
        {
            GameController.instance.liveEventsDialog.SetLiveEvent(currentEvent);
        }
    }
}
