// Stand-in for the GoKit tween library: tweens and flows that move configured properties over time, ticked each frame by a hidden MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Only seven curves are defined here; GoKit also has further families, such as Sine, Expo, Back,
/// Elastic and Bounce.
/// </summary>
public enum GoEaseType
{
    Linear,
    QuadIn,
    QuadOut,
    QuadInOut,
    CubicIn,
    CubicOut,
    CubicInOut
}

public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}

/// <summary>
/// Only Position is defined here; in GoKit this is a flags enum that can also shake scale and
/// rotation (Scale, Eulers).
/// </summary>
public enum GoShakeType
{
    Position = 1
}

public enum GoTweenState
{
    Running,
    Paused,
    Complete,
    Destroyed
}

public static class GoTweenUtils
{
    // Ease functions take (elapsed, start value, change in value, duration).
    public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType, GoTween tween)
    {
        switch (easeType)
        {
            case GoEaseType.QuadIn:
                return (t, b, c, d) => c * (t /= d) * t + b;
            case GoEaseType.QuadOut:
                return (t, b, c, d) => -c * (t /= d) * (t - 2) + b;
            case GoEaseType.QuadInOut:
                return (t, b, c, d) => (t /= d / 2) < 1 ? c / 2 * t * t + b : -c / 2 * ((--t) * (t - 2) - 1) + b;
            case GoEaseType.CubicIn:
                return (t, b, c, d) => c * (t /= d) * t * t + b;
            case GoEaseType.CubicOut:
                return (t, b, c, d) => c * ((t = t / d - 1) * t * t + 1) + b;
            case GoEaseType.CubicInOut:
                return (t, b, c, d) => (t /= d / 2) < 1 ? c / 2 * t * t * t + b : c / 2 * ((t -= 2) * t * t + 2) + b;
            default:
                return (t, b, c, d) => c * t / d + b;
        }
    }
}

public class GoTweenConfig
{
    // Each property, given the tween's target when the tween starts, captures its start value and
    // returns the setter for an eased fraction 0..1 of the way to its end value.
    internal readonly List<Func<object, Action<float>>> properties = new List<Func<object, Action<float>>>();
    internal Action<AbstractGoTween> onCompleteHandler;

    public float delay;
    public int iterations = 1;
    public GoLoopType loopType;
    public GoEaseType easeType = GoEaseType.Linear;

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        return scale(new Vector3(endValue, endValue, endValue), isRelative);
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        properties.Add(target =>
        {
            Transform t = (Transform)target;
            Vector3 start = t.localScale;
            Vector3 end = isRelative ? start + endValue : endValue;
            return f => t.localScale = Vector3.Lerp(start, end, f);
        });
        return this;
    }

    public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false)
    {
        return RectProperty(rt => rt.anchoredPosition, (rt, v) => rt.anchoredPosition = v, endValue, isRelative);
    }

    public GoTweenConfig anchorMin(Vector2 endValue, bool isRelative = false)
    {
        return RectProperty(rt => rt.anchorMin, (rt, v) => rt.anchorMin = v, endValue, isRelative);
    }

    public GoTweenConfig anchorMax(Vector2 endValue, bool isRelative = false)
    {
        return RectProperty(rt => rt.anchorMax, (rt, v) => rt.anchorMax = v, endValue, isRelative);
    }

    private GoTweenConfig RectProperty(Func<RectTransform, Vector2> get, Action<RectTransform, Vector2> set, Vector2 endValue, bool isRelative)
    {
        properties.Add(target =>
        {
            RectTransform rt = (RectTransform)target;
            Vector2 start = get(rt);
            Vector2 end = isRelative ? start + endValue : endValue;
            return f => set(rt, Vector2.Lerp(start, end, f));
        });
        return this;
    }

    // A public float property or field of the target, found by name.
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        properties.Add(target =>
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            PropertyInfo property = target.GetType().GetProperty(propertyName, flags);
            FieldInfo field = property == null ? target.GetType().GetField(propertyName, flags) : null;
            if (property == null && field == null)
            {
                Debug.LogError("GoKit: " + target.GetType().Name + " has no float property named " + propertyName);
                return f => { };
            }
            float start = Convert.ToSingle(property != null ? property.GetValue(target) : field.GetValue(target));
            float end = isRelative ? start + endValue : endValue;
            return f =>
            {
                float value = start + (end - start) * f;
                if (property != null)
                {
                    property.SetValue(target, value);
                }
                else
                {
                    field.SetValue(target, value);
                }
            };
        });
        return this;
    }

    // Moves the target by a random offset within the magnitude, shrinking to none as the tween nears its end.
    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        // shakeType is never read, so a shake here always moves the position alone.
        properties.Add(target =>
        {
            Transform t = (Transform)target;
            Vector3 origin = useLocalProperties ? t.localPosition : t.position;
            int frame = 0;
            return f =>
            {
                if (frame++ % Math.Max(1, frameMod) != 0)
                {
                    return;
                }
                float left = 1f - f;
                Vector3 offset = new Vector3(UnityEngine.Random.Range(-1f, 1f) * shakeMagnitude.x, UnityEngine.Random.Range(-1f, 1f) * shakeMagnitude.y, UnityEngine.Random.Range(-1f, 1f) * shakeMagnitude.z) * left;
                if (useLocalProperties)
                {
                    t.localPosition = origin + offset;
                }
                else
                {
                    t.position = origin + offset;
                }
            };
        });
        return this;
    }

    public GoTweenConfig setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    // -1 iterations loops forever; with PingPong each leg is one iteration.
    public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }
}

public abstract class AbstractGoTween
{
    private Action<AbstractGoTween> _onComplete;
    protected float elapsed;

    public GoTweenState state { get; protected set; } = GoTweenState.Paused;
    public float duration { get; protected set; }
    public float delay { get; protected set; }
    public int iterations { get; protected set; } = 1;
    public GoLoopType loopType { get; protected set; }
    public bool autoRemoveOnComplete { get; set; } = true;
    public float totalDuration => delay + duration * Math.Max(iterations, 1);

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        _onComplete = onComplete;
    }

    public void play()
    {
        if (state == GoTweenState.Complete)
        {
            elapsed = 0f;
        }
        if (state != GoTweenState.Destroyed)
        {
            state = GoTweenState.Running;
            Go.addTween(this);
        }
    }

    // Jumps to the end, as if the time had run out; a tween that loops forever is left as it is.
    public void complete()
    {
        if (iterations >= 0)
        {
            goTo(totalDuration);
        }
    }

    public void destroy()
    {
        state = GoTweenState.Destroyed;
        Go.removeTween(this);
    }

    // Advances by a frame's time; true once the tween has finished.
    internal bool tick(float deltaTime)
    {
        if (state != GoTweenState.Running)
        {
            return state != GoTweenState.Paused;
        }
        elapsed += deltaTime;
        return goTo(elapsed);
    }

    // Sets the tween to the given time since it began; true once it has finished.
    internal bool goTo(float time)
    {
        if (state == GoTweenState.Complete || state == GoTweenState.Destroyed)
        {
            return true;
        }
        state = GoTweenState.Running;
        elapsed = time;
        if (!apply(time))
        {
            return false;
        }
        state = GoTweenState.Complete;
        _onComplete?.Invoke(this);
        return true;
    }

    protected abstract bool apply(float time);

    internal abstract bool hasTarget(object target);
}

public class GoTween : AbstractGoTween
{
    private readonly GoTweenConfig _config;
    private readonly Func<float, float, float, float, float> _ease;
    private List<Action<float>> _setters;

    public object target { get; private set; }

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        this.duration = duration;
        _config = config;
        delay = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        _ease = GoTweenUtils.easeFunctionForType(config.easeType, this);
        setOnCompleteHandler(onComplete ?? config.onCompleteHandler);
    }

    protected override bool apply(float time)
    {
        // A target destroyed meanwhile ends the tween, as GoKit's per-tick target check does.
        if (target == null || (target is UnityEngine.Object o && o == null))
        {
            destroy();
            return false;
        }
        time -= delay;
        if (time < 0f)
        {
            return false;
        }
        if (_setters == null)
        {
            _setters = new List<Action<float>>();
            foreach (Func<object, Action<float>> property in _config.properties)
            {
                _setters.Add(property(target));
            }
        }
        bool done = iterations >= 0 && time >= duration * iterations;
        int iteration;
        float fraction;
        if (done || duration <= 0f)
        {
            iteration = Math.Max(iterations, 1) - 1;
            fraction = 1f;
        }
        else
        {
            iteration = (int)(time / duration);
            fraction = (time - iteration * duration) / duration;
        }
        if (loopType == GoLoopType.PingPong && iteration % 2 == 1)
        {
            fraction = 1f - fraction;
        }
        float eased = _ease(fraction, 0f, 1f, 1f);
        foreach (Action<float> setter in _setters)
        {
            setter(eased);
        }
        return done || (duration <= 0f && iterations >= 0);
    }

    internal override bool hasTarget(object target)
    {
        return Equals(this.target, target);
    }
}

// Plays tweens on one timeline, each from its insert time; complete when all are.
public class GoTweenFlow : AbstractGoTween
{
    private readonly List<KeyValuePair<float, AbstractGoTween>> _items = new List<KeyValuePair<float, AbstractGoTween>>();

    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        _items.Add(new KeyValuePair<float, AbstractGoTween>(startTime, tween));
        duration = Math.Max(duration, startTime + tween.totalDuration);
        return this;
    }

    protected override bool apply(float time)
    {
        bool allDone = true;
        foreach (KeyValuePair<float, AbstractGoTween> item in _items.ToArray())
        {
            if (time < item.Key || !item.Value.goTo(time - item.Key))
            {
                allDone = false;
            }
        }
        return allDone;
    }

    internal override bool hasTarget(object target)
    {
        return false;
    }

    internal void killTweensWithTarget(object target)
    {
        foreach (KeyValuePair<float, AbstractGoTween> item in _items)
        {
            if (item.Value.hasTarget(target))
            {
                item.Value.destroy();
            }
        }
    }
}

public static class Go
{
    private static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();
    private static GoKitDriver _driver;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        GoTween tween = new GoTween(target, duration, config);
        tween.play();
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (_driver == null)
        {
            GameObject host = new GameObject("GoKit");
            UnityEngine.Object.DontDestroyOnLoad(host);
            _driver = host.AddComponent<GoKitDriver>();
        }
        if (!_tweens.Contains(tween))
        {
            _tweens.Add(tween);
        }
    }

    public static void removeTween(AbstractGoTween tween)
    {
        _tweens.Remove(tween);
    }

    public static void killAllTweensWithTarget(object target)
    {
        foreach (AbstractGoTween tween in _tweens.ToArray())
        {
            if (tween.hasTarget(target))
            {
                tween.destroy();
            }
            else if (tween is GoTweenFlow flow)
            {
                flow.killTweensWithTarget(target);
            }
        }
    }

    internal static void Clear()
    {
        _tweens.Clear();
    }

    internal static void Tick(float deltaTime)
    {
        foreach (AbstractGoTween tween in _tweens.ToArray())
        {
            if (tween.tick(deltaTime) && tween.state == GoTweenState.Complete && tween.autoRemoveOnComplete)
            {
                _tweens.Remove(tween);
            }
        }
    }
}

internal class GoKitDriver : MonoBehaviour
{
    private void Update()
    {
        // Every tween advances here in Update by the scaled Time.deltaTime; GoKit can also tick a
        // tween in LateUpdate, in FixedUpdate or independently of the time scale, chosen per
        // tween.
        Go.Tick(Time.deltaTime);
    }

    // The tweens live with their driver, as GoKit's live with its object.
    private void OnDestroy()
    {
        Go.Clear();
    }
}
