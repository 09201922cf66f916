using System.Collections;
using System.Collections.Generic;

using IdleEngine.Modules;
using IdleEngine.Models;

using Spine.Unity;

using UnityEngine;

/// <summary>
/// Class PreviewBossAnimation.
/// Implements the <see cref="BaseOpponentAnimation{SkeletonGraphic}" />
/// </summary>
/// <seealso cref="BaseOpponentAnimation{SkeletonGraphic}" />
public class PreviewBossAnimation : BaseOpponentAnimation<SkeletonGraphic>
{
    /// <summary>
    /// The started
    /// </summary>
    private bool started = false;

    /// <summary>
    /// Gets the minimum graphics level for animation.
    /// </summary>
    /// <value>The minimum graphics level for animation.</value>
    protected override int minGraphicsLevelForAnimation { get { return 1; } }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    /// <returns>IEnumerator.</returns>
    protected override IEnumerator Start()
    {
        yield return base.Start();

        // The opponent is set before the victory event is subscribed and before started is set, so
        // OnEnable does not reload it while the first load is still running.
        yield return SetOpponent(GetOpponent());
        OpponentManager.instance.OnOpponentVictory += OnOpponentVictory;

        started = true;
    }

    /// <summary>
    /// Called when [enable].
    /// </summary>
    private void OnEnable()
    {
        // The preview can miss victory events while disabled, so it compares and reloads when
        // shown again.
        if(started && opponent != GetOpponent())
        {
            StartCoroutine(SetOpponent(GetOpponent()));
        }
    }

    /// <summary>
    /// Called when [destroy].
    /// </summary>
    private void OnDestroy()
    {
        OpponentManager.instance.OnOpponentVictory -= OnOpponentVictory;
    }

    /// <summary>
    /// Raises the opponent victory event.
    /// </summary>
    public void OnOpponentVictory(Opponent opp)
    {

        // Coroutines cannot start on an inactive object, so an inactive preview waits for
        // OnEnable.
        if (gameObject.activeInHierarchy && opponent != GetOpponent())
        {
            StartCoroutine(SetOpponent(GetOpponent()));
        }
    }

    /// <summary>
    /// Gets the opponent.
    /// </summary>
    /// <returns>Opponent.</returns>
    private Opponent GetOpponent()
    {
        // Below the last stage the next boss is previewed; at the last stage the current opponent
        // is shown.
        return OpponentManager.instance.Stage < ConfigManager.instance.MaxStage ? OpponentManager.instance.CurrentBoss : OpponentManager.instance.CurrentOpponent;
    }
}
