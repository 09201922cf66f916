/*
 * Flies a clickable drone sprite around the screen and hides it after a configured time. OnEnable
 * spawns it at one of two mirrored positions with a starting horizontal velocity. Update steers it
 * by reversing acceleration at the edges of the current stage's bounds, clamps velocity to that
 * stage's maximum and cycles through four stages. Once the intermittent ad duration has passed, it
 * accelerates outward and deactivates on leaving the screen, which reports the time to
 * IntermittentAdManager. OnClick plays a tap sound and shrinks the drone.
 */
using System.Collections;
using System;
using IdleEngine.Modules;
using UnityEngine;

[RequireComponent(typeof(Spine.Unity.SkeletonAnimation))]
public class Drone : MonoBehaviour
{
    private const float STARTING_SCALE = 0.67f;
    private const float SCALE_DOWN_TIME = 0.1f;

    /// <summary>
    /// Motion limits for one stage: bounds is the world-space rectangle the drone is steered into,
    /// maxVelocity caps each velocity axis and duration is the least time spent in the stage.
    /// </summary>
    [Serializable]
    public struct AnimationStageData
    {
        public Rect bounds;
        public Vector2 maxVelocity;
        public float duration;
    }

    [SerializeField]
    private Vector2 _acceleration;

    [SerializeField]
    private Vector2 _spawnPosition;

    [SerializeField]
    private AnimationStageData _verticalStage;

    [SerializeField]
    private AnimationStageData _horizontalStage;

    /// <summary>
    /// Stages advance in declaration order and wrap, alternating a hover in the vertical-stage
    /// bounds or their mirror with a crossing between them.
    /// </summary>
    enum AnimationStage
    {
        Left,
        LeftToRight,
        Right,
        RightToLeft,
    }
    private static readonly int ANIMATION_STAGE_COUNT = Enum.GetNames(typeof(AnimationStage)).Length;

    private AnimationStage _currentStage;

    /// <summary>
    /// Example: Right (2) gives RightToLeft (3), and RightToLeft (3) wraps to Left (0).
    /// </summary>
    private AnimationStage _nextStage
    {
        get
        {
            return (AnimationStage)(((int)_currentStage + 1) % ANIMATION_STAGE_COUNT);
        }
    }

    private float _lastStageStartTime;

    private Vector2 _velocity;
    private float _lastEnableTime;

    void OnEnable()
    {
        transform.localScale = new Vector3(STARTING_SCALE, STARTING_SCALE, 1);

        // Each side has even odds. One spawn uses _spawnPosition as given and the other mirrors
        // its x, and in both cases the drone starts in the crossing stage heading away from its
        // spawn side, with velocity to match.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            SetPosition(_spawnPosition);
            _currentStage = AnimationStage.RightToLeft;
            _velocity = new Vector2(-_horizontalStage.maxVelocity.x, _horizontalStage.maxVelocity.y);

        }
        else
        {
            SetPosition(new Vector2(-_spawnPosition.x, _spawnPosition.y));
            _currentStage = AnimationStage.LeftToRight;
            _velocity = new Vector2(_horizontalStage.maxVelocity.x, _horizontalStage.maxVelocity.y);
        }

        // Both clocks restart on every enable, so a reused drone gets a full ad duration and a
        // fresh first stage.
        _lastEnableTime = Time.time;
        _lastStageStartTime = Time.time;
    }

    void OnDisable()
    {
        SceneSingleton<IntermittentAdManager>.instance.SetDeactivateTime();
    }

    void Update()
    {
        var position = (Vector2)transform.position;
        var acceleration = Vector2.zero;
        AnimationStageData currentStageData;

        // if the duration has gone over and the drone is off screen, deactivate it
        if (_lastEnableTime + ConfigManager.instance.IntermittentAdDuration < Time.time)
        {
            // past the spawn position the drone is off screen
            if (Mathf.Abs(position.x) > Mathf.Abs(_spawnPosition.x))
            {
                // Deactivating runs OnDisable, which reports the time to IntermittentAdManager.
                gameObject.SetActive(false);
                return;
            }

            currentStageData = _horizontalStage;

            // Acceleration points away from the centre of the horizontal bounds, so the drone
            // speeds out toward whichever side it is already on.
            if (position.x > currentStageData.bounds.center.x)
            {
                acceleration.x = _acceleration.x;
            }
            else
            {
                acceleration.x = -_acceleration.x;
            }
        }
        else
        {
            currentStageData = GetStageData(_currentStage);

            // Inside a stage, x acceleration pushes back toward the bounds once the drone is
            // outside them, and otherwise keeps speeding up in the current direction, giving a
            // back-and-forth sweep capped by maxVelocity.
            if (position.x > currentStageData.bounds.xMax)
            {
                acceleration.x = -_acceleration.x;
            }
            else if (position.x < currentStageData.bounds.xMin)
            {
                acceleration.x = _acceleration.x;
            }
            else
            {
                acceleration.x = Mathf.Sign(_velocity.x) * _acceleration.x;
            }
        }

        // recalculate position bounds
        if (position.y > currentStageData.bounds.yMax)
        {
            acceleration.y = -_acceleration.y;
        }
        else if (position.y < currentStageData.bounds.yMin)
        {
            acceleration.y = _acceleration.y;
        }
        else
        {
            // Within the bounds the current vertical direction keeps accelerating, and it only
            // reverses after an edge is passed, so the motion overshoots the bounds slightly
            // before turning.
            acceleration.y = Mathf.Sign(_velocity.y) * _acceleration.y;
        }

        // add acceleration to velocity (with delta time first)
        acceleration *= Time.deltaTime;
        // Clamping uses the active stage's limits, so entering a slower stage reins in speed on
        // that frame. Example: an x velocity of 5 with maxVelocity.x of 3 becomes 3.
        _velocity = new Vector2(
            Mathf.Clamp(_velocity.x + acceleration.x, -currentStageData.maxVelocity.x, currentStageData.maxVelocity.x),
            Mathf.Clamp(_velocity.y + acceleration.y, -currentStageData.maxVelocity.y, currentStageData.maxVelocity.y)
            );

        // update position with velocity multiplied with delta time
        SetPosition(position + (_velocity * Time.deltaTime));

        var nextStageData = GetStageData(_nextStage);

        // if currentStageTime is over the stage duration and the drone is ready for the new animation stage to start, change it
        if (_lastStageStartTime + currentStageData.duration < Time.time && nextStageData.bounds.Contains(transform.position))
        {
            // The stage advances only once its duration is over and the drone is inside the next
            // stage's bounds, so a stage can run past its duration while the drone travels there.
            _currentStage = (AnimationStage)(((int)_currentStage + 1) % ANIMATION_STAGE_COUNT);

            _lastStageStartTime = Time.time;
        }

    }

    /// <summary>
    /// Keeps the existing z so only the 2D position changes.
    /// </summary>
    private void SetPosition(Vector2 worldPosition)
    {
        transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
    }

    private AnimationStageData GetStageData(AnimationStage stage)
    {
        switch (stage)
        {
            case AnimationStage.Left:
                return _verticalStage;
            case AnimationStage.Right:
                var rightPositionData = _verticalStage;
                // Right is the vertical stage mirrored across x = 0 by negating its centre;
                // setting center moves the Rect and keeps its size. Example: a centre of (4, 2)
                // becomes (-4, 2).
                rightPositionData.bounds.center = new Vector2(-rightPositionData.bounds.center.x, rightPositionData.bounds.center.y);
                return rightPositionData;
            case AnimationStage.LeftToRight:
            case AnimationStage.RightToLeft:
                return _horizontalStage;
            default:
                throw new ArgumentException("Unknown stage " + stage);
        }
    }

    public void OnClick()
    {
        StartCoroutine(OnClickCoroutine());
    }

    public IEnumerator OnClickCoroutine()
    {
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

        float startTime = Time.time;
        float endTime = Time.time + SCALE_DOWN_TIME;
        while (Time.time < endTime)
        {
            // From and to are swapped, so scale runs from 1 at the tap down to 0 at endTime;
            // halfway through the 0.1 s it is 0.5. The loop ends without setting exactly 0, so the
            // last frame's scale remains.
            float scale = Mathf.InverseLerp(endTime, startTime, Time.time);
            this.transform.localScale = new Vector3(scale, scale, 1);
            yield return null;
        }
    }
}
