/*
 * Shows a pooled floating marker with an optional sign, sprite and text label. It flies from a
 * start point to a destination under a parent transform, scales and tints its label in and out,
 * fades, then deactivates itself. CreateAtPosition reuses an inactive pooled instance or
 * instantiates the GameController prefab, resets its visuals and sets every phase time from the
 * travel distance, and Update then drives the animation each frame. On deactivation, OnDisable
 * invokes OnIconDestinationReached once and clears it, while the object stays in the pool for
 * reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClickIcon : MonoBehaviour
{
    /// <summary>
    /// Static, so one pool is shared by every ClickIcon; entries leave it only once destroyed.
    /// </summary>
    static List<ClickIcon> iconPool = new List<ClickIcon>();

    public Action OnIconDestinationReached;

    public Text signLabel;
    public Image icon;
    public Text label;

    Vector2 startPosition;
    Vector2 destination;

    /// <summary>
    /// While true, Update shifts every phase time forward by the frame's delta, so the animation
    /// freezes and later resumes where it stopped.
    /// </summary>
    public  bool pause;
    float timeScale;

    float startTime;
    float endTime;

    float scaleInStartTime;
    float scaleInEndTime;

    float moveEndTime;
    float fadeStartTime;
    float fadeEndTime;

    float scaleOutStartTime;
    float scaleOutEndTime;
    
    float startingScale;
    float holdingScale;
    float endingScale;
    
    Color startingColor;
    Color holdingColor;
    Color endingColor;

    CanvasGroup canvasGroup;
    bool fade = true;

    public static ClickIcon CreateAtPosition(Vector2 globalPosition, Vector2 globalDestination, string text, Sprite icon, Transform parentTrans,
        bool signed = false, int fontSize = 48, float timeScale = 1, float startingScale = 1f,
        float holdingScale = 1f, float endingScale = 1f, Color ? startingColor = null, Color ? holdingColor = null,
        Color ? endingColor = null, bool worldpos = true)
    {
        ClickIcon stat = null;
        for(int i = 0; i < iconPool.Count; ++i)
        {
            var item = iconPool[i];
            // Destroyed entries are dropped, and i is stepped back so the entry that slides into
            // this slot is not skipped.
            if(item == null || item.gameObject == null)
            {
                iconPool.RemoveAt( i );
                --i;
            }
            else if(!item.gameObject.activeInHierarchy)
            {
                // Moving it to the last sibling draws it above the other children of its current
                // parent. Alpha is reset because a reused icon may have ended faded out.
                item.gameObject.transform.SetAsLastSibling();
                item.gameObject.SetActive( true );
                stat = item;
                stat.GetComponent<CanvasGroup>().alpha = 1f;
                break;
            }
        }

        if(stat == null)
        {
            stat = Instantiate<ClickIcon>( Singleton<GameController>.instance.clickIconPrefab );
            iconPool.Add( stat );
        }

        Vector2 localPosition = parentTrans.InverseTransformPoint( globalPosition );
        Vector2 localDestination = parentTrans.InverseTransformPoint( globalDestination );
        // Without worldpos the positions are already in parentTrans's local space.
        if(!worldpos)
        {
            localPosition = globalPosition;
            localDestination = globalDestination;
        }
        
        // With worldPositionStays false, the icon takes the local values set next rather than
        // keeping its previous world placement.
        stat.transform.SetParent( parentTrans, false );
        stat.transform.localPosition = localPosition;
        stat.transform.localScale = Vector2.one;
        stat.icon.transform.localScale = Vector2.one;
        stat.label.transform.localScale = Vector2.one;

        stat.signLabel.fontSize = stat.signLabel.resizeTextMaxSize = fontSize;
        stat.label.fontSize = stat.label.resizeTextMaxSize = fontSize;
        // The sprite's preferred layout height follows the font size, so icon and text match in
        // height.
        stat.icon.GetComponent<LayoutElement>().preferredHeight = fontSize;

        stat.signLabel.enabled = signed;
        stat.icon.enabled = icon != null;
        stat.icon.sprite = icon;
        stat.label.text = text;
        // A reused icon drops the sprite color and fade setting of the form below.
        stat.icon.color = Color.white;
        stat.fade = true;

        //computation
        stat.startPosition = localPosition;
        stat.destination = localDestination;

        stat.timeScale = timeScale;

        //original speed
        float dist = (localPosition - localDestination).magnitude;
        // Example: a 300-unit travel gives TimeToLive 1, so with timeScale 2 ttl is 2 seconds. The
        // icon scales in over the first 0.8, holds until 1.4, then scales out and fades until 2,
        // when Update deactivates it.
        float ttl = TimeToLive( dist ) * timeScale ;

        stat.startTime = Time.time;
        stat.moveEndTime = Time.time + ttl;
        // RefreshFadeOutTime reads startPosition, destination and timeScale, so it must run after
        // they are set above.
        stat.RefreshFadeOutTime();

        stat.scaleInStartTime = Time.time;
        stat.scaleInEndTime = Time.time + ttl * 0.4f;

        stat.scaleOutStartTime = Time.time + ttl * 0.7f;
        stat.scaleOutEndTime = Time.time + ttl;

        stat.startingScale = startingScale;
        stat.holdingScale = holdingScale;
        stat.endingScale = endingScale;

        stat.startingColor = startingColor.HasValue ? startingColor.Value : Color.white;
        stat.holdingColor = holdingColor.HasValue ? holdingColor.Value : Color.white;
        stat.endingColor = endingColor.HasValue ? endingColor.Value : Color.white;

        return stat;
    }

    // Form with sprite settings: the sprite is spriteHeight × spriteScale high and tinted spriteColor; the label
    // goes from (red, green, blue) through textColor to vacuumColor. Without fade it stays opaque until it disables.
    public static ClickIcon CreateAtPosition(Vector2 globalPosition, Vector2 globalDestination, string text, Sprite icon, Transform parentTrans,
        bool fade, int spriteHeight, float spriteScale, float red, float green, float blue, Color textColor, Color spriteColor, Color vacuumColor)
    {
        // startingColor gets alpha 1 from the three channels, and the first form's default font
        // size 48, timeScale 1 and scales of 1 apply.
        ClickIcon stat = CreateAtPosition(globalPosition, globalDestination, text, icon, parentTrans,
            startingColor: new Color(red, green, blue), holdingColor: textColor, endingColor: vacuumColor);
        stat.icon.GetComponent<LayoutElement>().preferredHeight = spriteHeight * spriteScale;
        stat.icon.color = spriteColor;
        stat.fade = fade;
        return stat;
    }

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Runs whenever the object is deactivated, including the timed deactivation in Update.
    /// Clearing the callback keeps a pooled instance from firing it again on its next use.
    /// </summary>
    void OnDisable()
    {
        if(OnIconDestinationReached != null)
        {
            OnIconDestinationReached();
            OnIconDestinationReached = null;
        }
    }

    /// <summary>
    /// Travel time in seconds steps up with local distance: under 100 gives 0.5, under 200 gives
    /// 0.75, under 500 gives 1, under 650 gives 1.3, and anything farther gives 1.6.
    /// </summary>
    static float TimeToLive(float distance)
    {
        if(distance < 100f)
        {
            return 0.5f;
        }
        if(distance < 200f)
        {
            return 0.75f;
        }
        if(distance < 500f)
        {
            return 1;
        }
        if(distance < 650f)
        {
            return 1.3f;
        }
        return 1.6f;

    }

    /// <summary>
    /// Restarts the lifetime and fade from the current time without touching the move or scale
    /// times. Calling it on a live icon keeps it visible longer while its motion schedule stays as
    /// it was.
    /// </summary>
    public void RefreshFadeOutTime()
    {
        var ttl = TimeToLive((startPosition - destination).magnitude) * timeScale;
        endTime = Time.time + ttl;
        fadeStartTime = Time.time + ttl * 0.7f;
        fadeEndTime = Time.time + ttl;
    }

    void Update()
    {
        if(Time.time > endTime)
        {
            gameObject.SetActive( false );
            return;
        }

        if(pause)
        {
            startTime += Time.deltaTime;
            endTime += Time.deltaTime;
            scaleInStartTime += Time.deltaTime;
            scaleInEndTime += Time.deltaTime;
            moveEndTime += Time.deltaTime;
            fadeStartTime += Time.deltaTime;
            fadeEndTime += Time.deltaTime;
            scaleOutEndTime += Time.deltaTime;
            scaleOutStartTime += Time.deltaTime;

            return;
        }

        // Different exponents on each axis make the path curve: at t = 0.5, y has covered about 62
        // percent of its distance (0.5^0.7) and x about 38 percent (0.5^1.4).
        var t = Mathf.InverseLerp( startTime, moveEndTime, Time.time );
        var tX = Mathf.Pow( t, 0.7f );
        var tY = Mathf.Pow( t, 1.4f );
        var pos = new Vector2( Vector2.Lerp( startPosition, destination, tY ).x, Vector2.Lerp( startPosition, destination, tX ).y );

        transform.localPosition = pos;

        var f = Mathf.InverseLerp( fadeStartTime, fadeEndTime, Time.time );
        canvasGroup.alpha = 1f - f;
        if(!fade)
        {
            canvasGroup.alpha = 1f;
        }

        // The comparisons are strict, so the exact boundary frames fall into the hold branch,
        // which shows holdingScale and holdingColor.
        if(scaleInStartTime < Time.time && Time.time < scaleInEndTime)
        {
            var s = Mathf.InverseLerp( scaleInStartTime, scaleInEndTime, Time.time );

            icon.transform.localScale = Vector2.one * Mathf.Lerp( startingScale, holdingScale, s );
            label.transform.localScale = Vector2.one * Mathf.Lerp( startingScale, holdingScale, s );

            label.color = Color.Lerp( startingColor, holdingColor, s );
        }
        else if(scaleOutStartTime < Time.time && Time.time < scaleOutEndTime)
        {
            var s = Mathf.InverseLerp( scaleOutStartTime, scaleOutEndTime, Time.time );

            icon.transform.localScale = Vector2.one * Mathf.Lerp( holdingScale, endingScale, s );
            label.transform.localScale = Vector2.one * Mathf.Lerp( holdingScale, endingScale, s );

            label.color = Color.Lerp( holdingColor, endingColor, s );
        }
        else
        {
            icon.transform.localScale = Vector2.one * holdingScale;
            label.transform.localScale = Vector2.one * holdingScale;

            label.color = holdingColor;
        }
    }
}
