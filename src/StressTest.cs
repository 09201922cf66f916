using UnityEngine;
using UnityEngine.SceneManagement;

using Spine;
using Spine.Unity;
using IdleEngine.Modules;

/// <summary>
/// Class StressTest.
/// Implements the <see cref="UnityEngine.MonoBehaviour" />
/// </summary>
/// <seealso cref="UnityEngine.MonoBehaviour" />
[RequireComponent(typeof(SkeletonAnimation))]
public class StressTest : MonoBehaviour
{
	/// <summary>
	/// The skeleton
	/// </summary>
	private SkeletonAnimation skeleton;

	/// <summary>
	/// The animation change time in seconds
	/// </summary>
	private const float ANIMATION_CHANGE_TIME_SEC = 2f;
	/// <summary>
	/// The next animation change time
	/// </summary>
	private float nextAnimationChangeTime = 0f;
	/// <summary>
	/// The animation index
	/// </summary>
	private int animationIndex = 0;

	/// <summary>
	/// The skin change time in seconds
	/// </summary>
	private const float SKIN_CHANGE_TIME_SEC = 10f;
	/// <summary>
	/// The next skin change time
	/// </summary>
	private float nextSkinChangeTime = 0f;
	/// <summary>
	/// The skin index
	/// </summary>
	private int skinIndex = 0;

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		skeleton = GetComponent<SkeletonAnimation>();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		if (Time.time > nextAnimationChangeTime)
		{
			// The next time is set from now rather than from the old time, so a late frame pushes
			// the next change back instead of catching up.
			nextAnimationChangeTime = Time.time + ANIMATION_CHANGE_TIME_SEC;
			CycleAnimation();
		}

		if (Time.time > nextSkinChangeTime)
		{
			nextSkinChangeTime = Time.time + SKIN_CHANGE_TIME_SEC;
			CycleSkin();
		}
	}

	private void CycleAnimation()
	{
		ExposedList<Spine.Animation> animations = skeleton.Skeleton.Data.Animations;
		// Starts at index 1 on the first change; a skeleton with no animations divides by zero
		// here.
		animationIndex = (animationIndex + 1) % animations.Count;
		skeleton.AnimationState.SetAnimation(0, animations.Items[animationIndex].Name, true);
	}

	private void CycleSkin()
	{
		ExposedList<Skin> skins = skeleton.Skeleton.Data.Skins;
		// Skins cycle the same way, and the skin list must not be empty.
		skinIndex = (skinIndex + 1) % skins.Count;
		skeleton.skeleton.SetSkin(skins.Items[skinIndex]);
	}
}
