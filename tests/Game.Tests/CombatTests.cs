/*
 * Drives the running game through combat from the outside: the tests boot the game, wire only the
 * screen components they check onto new objects, then feed taps or let simulated time pass and
 * assert on manager state, recorded events and the text the screens show. Screen<T> records every
 * object it makes so Dispose can destroy them once a test ends. Event handlers are attached before
 * the action they watch, because the assertions read what those handlers recorded. Most tests end
 * by checking that the game logged no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class CombatTests : System.IDisposable
{
    /// <summary>
    /// Expression-bodied, so it is read again on each use and follows whatever instance the latest
    /// boot has set.
    /// </summary>
    static OpponentManager Opponents => OpponentManager.instance;
    /// <summary>
    /// Every object Screen&lt;T&gt; creates, kept so Dispose can destroy them.
    /// </summary>
    readonly List<GameObject> screens = new List<GameObject>();

    // Screens go while the managers they unhook from are still up.
    public void Dispose()
    {
        screens.ForEach(go => Object.Destroy(go));
        // Object.Destroy only takes effect later in the frame, so one frame is run to carry the
        // destruction out before the next test.
        TestGame.Frames(1);
    }

    // A screen component on a fresh object, its scene-wired fields set before it starts.
    T Screen<T>(params (string field, object value)[] fields) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        screens.Add(go);
        // AddComponent on an inactive object holds back Awake and OnEnable, so the component's
        // startup code sees the wired fields rather than nulls.
        go.SetActive(false);
        T screen = go.AddComponent<T>();
        foreach (var (field, value) in fields)
        {
            Wire(screen, field, value);
        }
        go.SetActive(true);
        return screen;
    }

    /// <summary>
    /// A bare label on its own object, not recorded in screens, so Dispose does not destroy it.
    /// </summary>
    static Text NewText() => new GameObject("Text").AddComponent<Text>();

    /// <summary>
    /// Checks that the match label starts at 1/10 and that one landed tap leaves the health bar
    /// partly full. Tapping on until the knockout event fires then pays exactly the precomputed
    /// reward, moves to match 2, and leaves the new opponent undamaged with a full bar.
    /// </summary>
    [Fact]
    public void TapsKnockOutTheOpponentPayItsRewardAndAdvanceTheMatch()
    {
        TestGame.Boot();
        Text matchText = NewText();
        Screen<MatchBar>(("_text", matchText));
        Text hpText = NewText();
        hpText.gameObject.AddComponent<LocalizationParamsManager>();
        OpponentHP hp = Screen<OpponentHP>(("text", hpText));
        // One frame is run so the screens update before their text is read.
        TestGame.Frames(1);
        Assert.Equal("1/10", matchText.text);

        Opponent first = Opponents.CurrentOpponent;
        // The reward and the coin total are read before any tap, so the knockout can be checked as
        // an exact sum.
        double reward = Opponents.RewardForKnockout(first);
        double cash = InventoryManager.instance.CurrentCoins();
        Assert.True(reward > 0);
        Program.Tap();
        // After one hit has had time to land, a fill strictly between 0.01 and 0.99 shows that the
        // tap hit without knocking the opponent out.
        TestGame.Seconds(CombatManager.HitLandTime);
        Assert.InRange(hp.GetComponent<Image>().fillAmount, 0.01f, 0.99f);

        Opponent knockedOut = null;
        // Subscribed after the first tap, so only knockouts from here on are recorded.
        Opponents.OnOpponentKnockedOut += (o, r) => knockedOut = o;
        TapUntil(() => knockedOut != null);
        Assert.Same(first, knockedOut);
        Assert.Equal(cash + reward, InventoryManager.instance.CurrentCoins());
        Assert.Equal(2, Opponents.Match);
        Assert.Equal("2/10", matchText.text);
        Assert.Equal(0, Opponents.CurrentOpponent.SustainedDamage);
        // A full bar right after the knockout shows that the fill follows the new opponent.
        Assert.Equal(1f, hp.GetComponent<Image>().fillAmount);
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// Taps 300 times, one frame apart, and checks every attack event to 9 decimal places: a crit
    /// deals Damage() times CritDamage(), any other attack deals Damage(). The crit count must lie
    /// within a factor of three of 300 × CritChance(); with a chance of 0.1 that is 10 to 90.
    /// </summary>
    [Fact]
    public void AttacksCritForCritDamageAtTheCritChance()
    {
        TestGame.Boot();
        Player player = PlayerManager.instance.Player;
        var attacks = new List<(double damage, bool crit)>();
        CombatManager.instance.OnPlayerAttack += (d, c) => attacks.Add((d, c));
        for (int i = 0; i < 300; i++)
        {
            Program.Tap();
            TestGame.Frames(1);
        }
        // Exactly one attack event per tap, none lost or doubled.
        Assert.Equal(300, attacks.Count);
        Assert.All(attacks, a => Assert.Equal(a.crit ? player.Damage() * player.CritDamage() : player.Damage(), a.damage, 9));
        // The wide bounds let the check pass over random rolls.
        Assert.InRange(attacks.Count(a => a.crit), 300 * player.CritChance() / 3, 300 * player.CritChance() * 3);
    }

    /// <summary>
    /// Plays through stage 1: the boss timer starts hidden, a miniboss comes at match 10, and the
    /// timer shows once that fight is on. Beating the miniboss moves to stage 2 match 1, records 2
    /// as the highest stage, hides the timer and shifts every stage node label up by one. A boosted
    /// climb then reaches the configured boss stage, where the boss is of the Boss type and has an
    /// encounter.
    /// </summary>
    [Fact]
    public void AfterTheMatchesABossComesAndBeatingItAdvancesTheStage()
    {
        TestGame.Boot();
        Text timerText = NewText();
        BossTimer timer = Screen<BossTimer>(("_text", timerText));
        // Five stage nodes, each an Image with a Text label and a border Image beneath it.
        var nodes = Enumerable.Range(0, 5).Select(i =>
        {
            Image node = new GameObject("Node" + i).AddComponent<Image>();
            new GameObject("Label").AddComponent<Text>().transform.SetParent(node.transform);
            new GameObject("Border").AddComponent<Image>().transform.SetParent(node.transform);
            return node;
        }).ToList();
        // The backgrounds array is sized to the environment colour count and left holding only
        // nulls.
        Screen<StageDisplay>(("nodes", nodes), ("backgrounds", new Sprite[EnvironmentManager.ENVIRONMENT_COLOR_COUNT_V2]));
        TestGame.Frames(1);
        Assert.False(timer.gameObject.activeSelf);
        // Labels are sorted in descending order before the comparison, so the check holds whatever
        // order the nodes sit in; string order matches number order because every label is a
        // single digit.
        Assert.Equal(new[] { "3", "2", "1", "0", "0" }, nodes.Select(n => n.GetComponentInChildren<Text>().text).OrderByDescending(s => s));

        TapUntil(() => Opponents.CurrentOpponent.IsBoss);
        Assert.Equal(Opponent.OpponentType.Miniboss, Opponents.CurrentOpponent.OppType);
        Assert.Equal((1, 10), (Opponents.Stage, Opponents.Match));
        TestGame.Seconds(1);
        Assert.True(timer.gameObject.activeSelf);
        Assert.Equal("0:29", timerText.text);

        TapUntil(() => Opponents.Stage == 2);
        Assert.Equal(1, Opponents.Match);
        Assert.False(Opponents.CurrentOpponent.IsBoss);
        Assert.Equal(2, Opponents.GetHighestStageReached());
        TestGame.Seconds(1);
        Assert.False(timer.gameObject.activeSelf);
        Assert.Equal(new[] { "4", "3", "2", "1", "0" }, nodes.Select(n => n.GetComponentInChildren<Text>().text).OrderByDescending(s => s));

        // With a damage boost, on to the stage that ends on the configured boss and its encounter.
        BoostManager.instance.RunBoost(new Boost(10000, AlliedCombatant.GlobalDamageConstant, 600));
        // Read from the config, so the target follows the data file rather than a fixed number.
        int stagesPerBoss = ConfigManager.instance.StagesPerBoss;
        TapUntil(() => Opponents.Stage == stagesPerBoss && Opponents.CurrentOpponent.IsBoss, 300);
        Assert.Equal(Opponent.OpponentType.Boss, Opponents.CurrentOpponent.OppType);
        Assert.NotNull(Opponents.GetCurrentEncounter());
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// Tapping out outside a boss fight leaves a normal opponent. A challenged boss raises no
    /// victory half a second before its time runs out, and wins half a second after it. Two later
    /// knockouts leave the player at stage 1 match 10 without the boss returning. A new challenge
    /// starts a full timer, and tapping out then also counts as the boss's win.
    /// </summary>
    [Fact]
    public void RunningOutOfTimeOrTappingOutLosesTheBossFightUntilItIsChallengedAgain()
    {
        TestGame.Boot();
        var fightBoss = Screen<FightBossButton>();
        var tapOut = Screen<TapOutButton>();
        tapOut.OnClick();
        Assert.False(Opponents.CurrentOpponent.IsBoss);

        fightBoss.OnClick();
        Opponent boss = Opponents.CurrentOpponent;
        Assert.True(boss.IsBoss);
        Assert.Equal(10, Opponents.Match);
        Opponent winner = null;
        Opponents.OnOpponentVictory += o => winner = o;
        // Brackets the deadline: with a 30 second limit, nothing happens by 29.5 s and the victory
        // has come by 30.5 s.
        TestGame.Seconds(CombatManager.instance.TimeToDefeatBoss() - 0.5);
        Assert.Null(winner);
        TestGame.Seconds(1);
        Assert.Same(boss, winner);
        Assert.False(Opponents.CurrentOpponent.IsBoss);

        // Beaten jobbers no longer bring the boss on.
        int knockouts = 0;
        Opponents.OnOpponentKnockedOut += (o, r) => knockouts++;
        TapUntil(() => knockouts == 2);
        Assert.False(Opponents.CurrentOpponent.IsBoss);
        // The match stays at 10 after the knockouts, so it does not move past the boss slot while
        // the boss is not being fought.
        Assert.Equal((1, 10), (Opponents.Stage, Opponents.Match));

        fightBoss.OnClick();
        Assert.True(Opponents.CurrentOpponent.IsBoss);
        // Compared before any time passes, so a new challenge restarts the full timer rather than
        // resuming the lost one.
        Assert.Equal(CombatManager.instance.TimeToDefeatBoss(), CombatManager.instance.GetBossTimeRemaining());
        bool tappedOut = false;
        Opponents.OnPlayerTappedOut += () => tappedOut = true;
        // Cleared so that only the tap-out's own victory event can set it.
        winner = null;
        tapOut.OnClick();
        Assert.True(tappedOut);
        Assert.Same(boss, winner);
        Assert.False(Opponents.CurrentOpponent.IsBoss);
        Assert.Equal(1, Opponents.Stage);
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// A hired teammate fights with no taps at all. Over 30 seconds its attack count is 30 divided
    /// by its cooldown, truncated, or one fewer; a 2.5 s cooldown gives 11 or 12. Its attacks also
    /// knock out opponents and earn coins.
    /// </summary>
    [Fact]
    public void AHiredTeammateFightsWithoutTaps()
    {
        TestGame.Boot();
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        CombatManager.instance.HireTeammate(enzo, 0, true);
        int attacks = 0, knockouts = 0;
        // Counts only attacks by this teammate.
        CombatManager.instance.OnTeammateAttack += (t, d, c) => attacks += t == enzo ? 1 : 0;
        Opponents.OnOpponentKnockedOut += (o, r) => knockouts++;
        double cash = InventoryManager.instance.CurrentCoins();

        TestGame.Seconds(30);
        Assert.InRange(attacks, (int)(30 / enzo.Cooldown()) - 1, (int)(30 / enzo.Cooldown()));
        Assert.True(knockouts > 0);
        Assert.True(InventoryManager.instance.CurrentCoins() > cash);
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// A boosted opponent damage constant and a challenged boss knock out both the player and the
    /// teammate. While both are down, team DPS is zero and taps make no attack. The player gets up
    /// after its own knockout cooldown with its damage cleared, and the teammate stays down until
    /// its later cooldown, checked just before and just after.
    /// </summary>
    [Fact]
    public void KnockedOutAlliesSitOutUntilTheirCooldownThenGetUp()
    {
        TestGame.Boot();
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        CombatManager.instance.HireTeammate(enzo, 0, true);
        Player player = PlayerManager.instance.Player;
        var knockedOut = new List<IAlliedCombatant>();
        var revived = new List<IAlliedCombatant>();
        CombatManager.instance.OnTeammateKnockedOut += c => knockedOut.Add(c);
        CombatManager.instance.OnTeammateRevived += c => revived.Add(c);
        int playerAttacks = 0;
        CombatManager.instance.OnPlayerAttack += (d, c) => playerAttacks++;

        // A boss that hits hard enough to knock everyone out with one blow.
        BoostManager.instance.RunBoost(new Boost(1000, Opponent.OpponentDamageConstant, 600));
        OpponentManager.instance.ChallengeBoss();
        TestGame.RunUntil(() => knockedOut.Count == 2, 10);
        Assert.True(enzo.IsKnockedOut() && player.IsKnockedOut());
        Assert.Equal(0, CombatManager.instance.GetTeamDPS());
        Program.Tap();
        Assert.Equal(0, playerAttacks);

        TestGame.Seconds(player.KnockoutCooldown() + 0.1);
        // At this point only the player has been revived, so the list holds the player alone.
        Assert.Equal(new IAlliedCombatant[] { player }, revived);
        Assert.Equal(0, player.SustainedDamage);
        // Elapsed time since the knockout is now the teammate's cooldown minus 0.4 s, and the next
        // 0.6 s step brings it to the cooldown plus 0.2 s.
        TestGame.Seconds(enzo.KnockoutCooldown() - player.KnockoutCooldown() - 0.5);
        Assert.True(enzo.IsKnockedOut());
        TestGame.Seconds(0.6);
        Assert.False(enzo.IsKnockedOut());
        Assert.Contains(enzo, revived);
        Assert.Empty(TestGame.Exceptions);
    }
}
