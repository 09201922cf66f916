/*
 * Shakes this transform's local position around where it was at Awake. The shake is a run of short
 * straight moves toward random targets that alternate sides in x, shrink as the run goes on, and
 * end back at the start. SmallShake and BigShake pick a serialized preset, and LateUpdate moves
 * between targets, asking RandomizeShakeTarget for the next one when a move's time is up.
 * StopShaking, also called when DialogManager announces a screenshot, snaps back and ends the run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraShaker : SceneSingleton<CameraShaker>
{
    [System.Serializable]
    public struct ShakePreset
    {
        public Vector2 maxDisplacement;
        public float singleShakeDuration;
        public float minTotalShakeDuration;
        public float maxTotalShakeDuration;
    }

    [SerializeField] ShakePreset _smallShake;
    [SerializeField] ShakePreset _bigShake;

    float _totalShakeStartTime;
    float _totalShakeEndTime;
    ShakePreset _currentShakePreset = new ShakePreset();
    float _singleShakeStartTime;
    float _singleShakeEndTime;
    Vector2 _shakeStartPos;
    Vector2 _shakeEndPos;
    bool _lastShakePositiveX;

    private Vector3 _startPos;

    protected override void Awake()
    {
        _startPos = transform.localPosition;
    }
    /// <summary>
    /// Polls each frame until the DialogManager singleton exists, and only then subscribes.
    /// </summary>
    IEnumerator Start()
    {
        while( SceneSingleton<DialogManager>.instance == null )
            yield return null;
        SceneSingleton<DialogManager>.instance.OnWillTakeScreenshot += OnWillTakeScreenshot;
    }

    private void OnDestroy()
    {
        if(SceneSingleton<DialogManager>.instance != null)
        {
            SceneSingleton<DialogManager>.instance.OnWillTakeScreenshot -= OnWillTakeScreenshot;
        }
    }

    public void SmallShake()
    {
        Shake( _smallShake );
    }

    public void BigShake()
    {
        Shake( _bigShake );
    }

    public void StopShaking()
    {
        transform.localPosition = _startPos;
        _totalShakeEndTime = Time.time;
    }

    public void OnWillTakeScreenshot()
    {
        StopShaking();
    }

    void Shake(ShakePreset preset)
    {
        // No shake starts while any bottom menu tab is open.
        if(SceneSingleton<BottomMenu>.instance.ActiveTab() != BottomMenu.Tab.None)
            return;

        _totalShakeStartTime = Time.time;
        // The run lasts a random time between the preset's min and max total durations.
        _totalShakeEndTime = Time.time + Random.Range( preset.minTotalShakeDuration, preset.maxTotalShakeDuration );

        _currentShakePreset = preset;

        RandomizeShakeTarget();
    }

    void LateUpdate()
    {
        // Outside a run, x and y are reset every frame while z is kept as it is.
        if(Time.time >= _totalShakeEndTime)
        {
            transform.localPosition = new Vector3(_startPos.x, _startPos.y, transform.localPosition.z);
        }
        else
        {
            var t = Mathf.InverseLerp( _singleShakeStartTime, _singleShakeEndTime, Time.time );

            var pos = Vector2.Lerp( _shakeStartPos, _shakeEndPos, t );
            transform.localPosition = new Vector3( pos.x, pos.y, transform.localPosition.z );

            if(Time.time > _singleShakeEndTime)
                RandomizeShakeTarget();
        }
    }

    void RandomizeShakeTarget()
    {
        _singleShakeStartTime = Time.time;
        _shakeStartPos = transform.localPosition;
        // A move is cut short so it never ends after the run does; when that happens, it is the
        // last move and heads to _startPos.
        _singleShakeEndTime = Mathf.Min( Time.time + _currentShakePreset.singleShakeDuration, _totalShakeEndTime );

        if(_singleShakeEndTime == _totalShakeEndTime)
        {
            _shakeEndPos = _startPos; // position should return to original spot
        }
        else
        {
            // The arguments are reversed, so t runs from 1 at the run's start to 0 at its end.
            // After easing, 1 stays 1, 0.5 stays 0.5 and 0.25 becomes 0.0625, shrinking the random
            // offsets toward the end.
            var t = Mathf.InverseLerp( _totalShakeEndTime, _totalShakeStartTime, Time.time );
            t = EaseInOutCubic( t );
            _shakeEndPos = new Vector2( Random.Range( 0, _currentShakePreset.maxDisplacement.x * t ) + _startPos.x, Random.Range( 0, _currentShakePreset.maxDisplacement.y * t ) + _startPos.y );
            // Every other target is mirrored across _startPos.x, so moves swing left and right; y
            // offsets are not mirrored.
            if(_lastShakePositiveX)
                _shakeEndPos.x = 2 * _startPos.x - _shakeEndPos.x;
            _lastShakePositiveX = !_lastShakePositiveX;
        }
    }

    float EaseInOutCubic(float t)
    {
        if(t < 0.5f)
            return 4 * t * t * t;

        t = 2 * t - 2;
        return 0.5f * t * t * t + 1;
    }
}
