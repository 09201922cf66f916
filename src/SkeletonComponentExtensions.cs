using System.Collections.Generic;
using Spine;
using Spine.Unity;

/// <summary>
/// Helpers the animation scripts call on skeleton components: reset, start, overlay tracks.
/// </summary>
public static class SkeletonComponentExtensions
{
    // Clears the track and puts the skeleton back in its setup pose, except the slots to keep.
    public static void ResetAnimation<T>(this T component, int trackIndex = 0, IEnumerable<string> slotsToKeep = null)
        where T : ISkeletonComponent, IAnimationStateComponent
    {
        component.AnimationState.ClearTrack(trackIndex);
        component.Skeleton.SetBonesToSetupPose();
        component.Skeleton.SetSlotsToSetupPose(slotsToKeep);
    }

    // Clears every track, resets the pose (keeping the given slots) and plays the animation on track 0.
    public static TrackEntry ResetAndStartAnimation<T>(this T component, string animationName, bool loop = true, IEnumerable<string> slotsToKeep = null)
        where T : ISkeletonComponent, IAnimationStateComponent
    {
        component.AnimationState.ClearTracks();
        component.Skeleton.SetBonesToSetupPose();
        component.Skeleton.SetSlotsToSetupPose(slotsToKeep);
        return component.AnimationState.SetAnimation(0, animationName, loop);
    }

    // Plays the animation on the first track from firstTrack up that is empty or has finished.
    public static TrackEntry PlayOnFirstOpenTrack<T>(this T component, string animationName, bool loop, int firstTrack = 1)
        where T : ISkeletonComponent, IAnimationStateComponent
    {
        AnimationState state = component.AnimationState;
        int track = firstTrack;
        for (TrackEntry entry = state.GetCurrent(track); entry != null && (entry.Loop || !entry.IsComplete); entry = state.GetCurrent(track))
        {
            track++;
        }
        return state.SetAnimation(track, animationName, loop);
    }
}
