/*
 * Plays background music, one-shot sound effects and voice-over lines through a set of AudioSource
 * components that live on this object. Awake takes one source for looping music and two for
 * voice-overs, and the rest form a pool that PlaySound hands out by availability and priority. A
 * coroutine started in Start runs every frame and swaps between the looping music, a temporary
 * background clip and a mute state, fading between them. Game events wired up by AttachListeners
 * trigger sounds and voice-over lines. Voice-over lines are chosen from CSV data by rate limits,
 * speaker availability, a shared cooldown and per-clip scores.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text;
using System.Globalization;
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Modules;

/// <summary>
/// Controller that manages audio from the various Audiosources.
/// Audio clips can be linked to the manager through the Unity Editor.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    #region Const Vars
    /// <summary>
    /// Unity AudioSource priorities run from 0 (most important) to 256, so SpamPriority is the
    /// easiest to steal and HighPriority is the hardest.
    /// </summary>
    public const int SpamPriority = 255;
    public const int NormalPriority = 128;    
    public const int HighPriority = 1;
    #endregion

    #region Private Vars
    //Audio source pooling
    private List<AudioSource> audioPool;
    /// <summary>
    /// Plays the looping music track (bgm or userBackgroundMusic); it is taken out of the pool in
    /// Awake, so PlaySound never hands it out.
    /// </summary>
    private AudioSource backgroundSource;
    /// <summary>
    /// The pool source currently playing userBackgroundClip. PlaySound skips it so effects never
    /// steal it; it stays null until _BackgroundLoop first plays a clip.
    /// </summary>
    private AudioSource userBackgroundSource;
    /// <summary>
    /// A pending or playing one-off background clip that pauses the music while it plays;
    /// _BackgroundLoop clears it once it finishes on its own.
    /// </summary>
    private AudioClip userBackgroundClip;
    /// <summary>
    /// When non-null, replaces bgm as the looping music; _BackgroundLoop swaps it in on its next
    /// pass.
    /// </summary>
    private AudioClip userBackgroundMusic;
    private bool userBackgroundLoop;
    #endregion

    #region Public Clips
    //Background music.
    public AudioClip bgm;
    /// <summary>
    /// Start queues this as the first background clip, so it plays over the paused bgm once it has
    /// loaded.
    /// </summary>
    public AudioClip titleTrack;
    public AudioClip cardOpeningMusic;

    /// <summary>
    /// Each list is played through PlaySound(List), which picks one entry at random per call.
    /// </summary>
    public List<AudioClip> abilityRelease;
    public List<AudioClip> bossAttack;
    public List<AudioClip> tapSounds;
    public List<AudioClip> teammateAttackSounds;
    public List<AudioClip> teammateCritSounds;
    public List<AudioClip> maleHitSounds;
    public List<AudioClip> femaleHitSounds;
    public List<AudioClip> crowdBoos;
    public List<AudioClip> crowdCheers;
    public List<AudioClip> passiveSkillUnlockSounds;
    public AudioClip bossRoarFemale;
    public AudioClip bossRoarMale;

    public AudioClip briefcaseSpawn;
    public AudioClip briefcaseLoop;
    public AudioClip briefcaseOpen;
    public AudioClip briefcaseGlow;

    public AudioClip cardSliding;
    public AudioClip cardFlip;
    public AudioClip cardUnlock3;
    public AudioClip cardUnlock4;
    public AudioClip cardUpgrade;

    public AudioClip cashEarned;

    public AudioClip challengerIntro;
    public AudioClip challengerLoss;
    public AudioClip challengerWin;

    public AudioClip crowdYes;

    public AudioClip dailyRewardIntro;

    public AudioClip eventPointEarned;    

    public AudioClip goldEarned;

    public AudioClip idleCashCollect;
    public AudioClip idleCashDouble;
    public AudioClip idleCashMax;
    public AudioClip idleCashPileup;

    public AudioClip jeritronExtend;
    public AudioClip jeritronPowerOn;
    public AudioClip jeritronUpgrade;

    public AudioClip levelUp;

    public AudioClip menuTap;

    public AudioClip packOpening;

    public AudioClip perkPointEarned;
    public AudioClip perkPointSpent;

    public AudioClip powerTick;

    public AudioClip prestigeCharge;
    public AudioClip pyro;
    public AudioClip ringBell;

    public AudioClip shardTick;

    public AudioClip spinLoop;
    public AudioClip spinFinished;

    public AudioClip starUpgrade;

    public AudioClip textSlide;
    #endregion

    #region Public Vars
    //Background music volume
    public const float backgroundVolumeDefault = 0.3f;
    public const float effectVolumeDefault = 0.6f;

    /// <summary>
    /// Fade length in seconds used by _BackgroundLoop; MuteAudio sets it to 0 for an instant cut
    /// and LoadBackgroundClip sets it to the caller's value.
    /// </summary>
    private float userBackgroundFade = 0.5f;
    private float backgroundVolume = 0.4f;
    /// <summary>
    /// The setter writes straight to both music sources, so userBackgroundSource must already be
    /// set; a fade running at the time overwrites this on its next frame.
    /// </summary>
    public float BackgroundVolume
    {
        get { return backgroundVolume; }
        set
        {
            backgroundVolume = value;
            backgroundSource.volume = backgroundVolume;
            userBackgroundSource.volume = backgroundVolume;
        }
    }

    private float effectVolume = 0.6f;
    /// <summary>
    /// Pool sources take the exact level, while voice-over sources are only on (1) or off (0): for
    /// example, 0.3 gives the pool 0.3 and the voice-overs 1.
    /// </summary>
    public float EffectVolume
    {
        get { return effectVolume; }
        set
        {
            effectVolume = value;
            for (int i = 0; i < audioPool.Count; ++i)
            {
                audioPool[i].volume = effectVolume;
            }
            for (int i = 0; i < voSources.Count; ++i)
            {
                voSources[i].volume = effectVolume > 0 ? 1f : 0;
            }
        }
    }

    /// <summary>
    /// Read by PlaySound and _BackgroundLoop; MuteAudio is the only place that changes it.
    /// </summary>
    private bool muted = false;

    #endregion

    #region Private Voice-Over Vars
    /// <summary>
    /// Voice-over clips grouped by event id, filled by LoadVoiceClips and searched by
    /// PlayVoiceOver.
    /// </summary>
    private Dictionary<string, List<VoiceOverClip>> voiceOverClips = new Dictionary<string, List<VoiceOverClip>>();
    private List<AudioSource> voSources = new List<AudioSource>();
    /// <summary>
    /// Time at which each speaker may talk again. LoadVoiceClips adds every known speaker so the
    /// indexer lookups in PlayVoiceOver find an entry.
    /// </summary>
    private Dictionary<string, DateTime> speakerAvailability = new Dictionary<string, DateTime>();
    /// <summary>
    /// Cooldown shared by all non-high-priority voice-overs, pushed forward each time a line plays.
    /// </summary>
    private DateTime nextVO = DateTime.MinValue;
    /// <summary>
    /// Set by OnTeammatesChanged and consumed by OnTabChanged, so the team-change voice-over waits
    /// until the menu closes.
    /// </summary>
    private bool teamCompositionChanged;
    private List<Teammate> previousTeamComp;
    private bool debugVO = false;
    #endregion

    #region Initialization
    /// <summary>
    /// Saved settings map to fixed defaults: MusicEnabled 1 gives 0.3 and 0 gives 0. If a key is
    /// missing, the field initialisers (0.4 music, 0.6 effects) stay in place. The pool starts with
    /// the components already on the object; the first goes to music and the next two go to
    /// voice-overs.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (PlayerPrefs.HasKey("MusicEnabled"))
            backgroundVolume = (PlayerPrefs.GetInt("MusicEnabled", 1) > 0) ? backgroundVolumeDefault : 0;

        if (PlayerPrefs.HasKey("SFXEnabled"))
            effectVolume = (PlayerPrefs.GetInt("SFXEnabled", 1) > 0) ? effectVolumeDefault : 0;
        
        // Capacity 32 is the target size that PopulateAdditionalSources reads when it adds more
        // sources.
        audioPool = new List<AudioSource>(32);
        audioPool.AddRange(gameObject.GetComponents<AudioSource>());
        StartCoroutine(PopulateAdditionalSources());

        // set up background source.
        backgroundSource = audioPool.Pop(0);
        // Priority 0 keeps the music from being dropped by Unity's voice limiting.
        backgroundSource.priority = 0;
        backgroundSource.loop = true;
        backgroundSource.clip = bgm;
        backgroundSource.volume = backgroundVolume;

        for (int i = 0; i < audioPool.Count; ++i)
        {
            audioPool[i].volume = effectVolume;
        }

        //Voice-over audio sources
        voSources.Add(audioPool.Pop(0));
        voSources.Add(audioPool.Pop(0));
        // Voice-over sources play at full volume whenever effects are enabled at all, matching the
        // EffectVolume setter.
        for (int i = 0; i < voSources.Count; ++i)
        {
            voSources[i].volume = effectVolume > 0 ? 1f : 0;
        }
    }


    /// <summary>
    /// Adds sources one per frame so the setup cost is spread out; playOnAwake is cleared so a new
    /// source stays silent until PlaySound starts it.
    /// </summary>
    private IEnumerator PopulateAdditionalSources()
    {
        for (int i = 0; i < audioPool.Capacity - audioPool.Count; ++i)
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            audioPool.Add(source);
            yield return null;
        }            
    }

    #endregion

    #region Play Music / Sounds
    /// <summary>
    /// Runs after every Awake, so the music source and the pool already exist here.
    /// </summary>
    private void Start()
    {
        // play default background loop.
        backgroundSource.Play();        
        // A fade of 0 makes the first switch from bgm to the title track immediate instead of a
        // half-second fade.
        PlayBackgroundClip(titleTrack, false, 0f);

        StartCoroutine(_BackgroundLoop());

        // Ads mute without a fade, so music and effects cut at once; closing an ad unmutes with
        // the default fade, which restores the 0.5 s music fade.
        Singleton<AdManager>.instance.adOpenedCallback += delegate ()
        {
            MuteAudio(true, false);
        };        
        Singleton<AdManager>.instance.adClosedCallback += delegate ()
        {
            MuteAudio(false);
        };
    }

    /// <summary>
    /// Runs forever, one pass per frame. Each pass fades the music out when a one-off clip is
    /// waiting, the game is muted or the music track must change. It then plays one-off clips until
    /// none remain, swaps the music track if needed, and fades the music back in when it is silent
    /// and not muted.
    /// </summary>
    private IEnumerator _BackgroundLoop()
    {
        while(true)
        {
            // The wanted music is userBackgroundMusic when set, else bgm; a mismatch means the
            // track must change.
            bool newBgm = (backgroundSource.clip != (userBackgroundMusic == null ? bgm : userBackgroundMusic));

            // If there's a user background audio clip to process, loop its play cycle and pause the BGM while on.
            if (userBackgroundClip != null || muted || newBgm)
            {
                // The check skips a redundant fade when the music is already silent, for example
                // after a previous pass.
                if (backgroundSource.volume > 0)
                    yield return StartCoroutine(FadeOut(backgroundSource, userBackgroundFade));                
            }
            // Repeats so that a clip replaced during playback is followed straight away by the new
            // one without the music resuming in between.
            while (userBackgroundClip != null && !muted)
            {
                backgroundSource.Pause();
                // Priority 0 makes the one-off clip win slot selection; its volume is then forced
                // to the music level, because PlaySound applies the effect volume.
                userBackgroundSource = PlaySound(userBackgroundClip, 0, userBackgroundLoop);
                userBackgroundSource.volume = backgroundVolume;
                // Stops waiting when the clip ends, when it is replaced or cleared through
                // PlayBackgroundClip, or when the game is muted.
                while (userBackgroundSource.isPlaying && (userBackgroundClip != null && userBackgroundClip == userBackgroundSource.clip) && !muted)                
                    yield return null;

                // Still playing means it was interrupted (replaced, cleared or muted), so it fades
                // and stops. Otherwise it ended naturally and its audio data is released. A
                // looping clip only leaves through the first branch.
                if (userBackgroundSource.isPlaying)
                {
                    yield return StartCoroutine(FadeOut(userBackgroundSource, userBackgroundFade));
                    userBackgroundSource.Stop();
                }
                else if (userBackgroundClip != null)
                {
                    userBackgroundClip.UnloadAudioData();
                    userBackgroundClip = null;
                }
            }

            // Rechecked after the one-off clips, because ChangeBackgroundMusic may have been
            // called while they played.
            newBgm = (backgroundSource.clip != (userBackgroundMusic == null ? bgm : userBackgroundMusic));
            if (newBgm)
            {
                backgroundSource.Stop();
                backgroundSource.clip = (userBackgroundMusic == null ? bgm : userBackgroundMusic);
                backgroundSource.Play();
            }

            // A volume of 0 is how the earlier steps mark the music as faded out or paused; the
            // fade in also resumes it.
            if (backgroundSource.volume == 0 && !muted)
            {
                backgroundSource.UnPause();
                yield return StartCoroutine(FadeIn(backgroundSource, userBackgroundFade));
            }
            yield return null;
        }
    }

    /// <summary>
    /// Play the specified sound.
    /// </summary>
    /// <param name="clip">The audio clip to play.</param>
    /// <param name="priority">Priority to use.  Higher priority means more likely to NOT get replaced when all sounds in use.</param>
    /// <param name="loop">Should the sound be looped.</param>
    public AudioSource PlaySound(AudioClip clip, int priority = NormalPriority, bool loop = false, bool exclusive = false, float pitch = 1)
    {
        // Grab the first AudioSource object from the pool that is either (a) not already playing or (b) is already playing but has a
        // lower priority than the new SFX.
        AudioSource result = null;
        // A scan of the whole pool keeps the last idle source if there is one. If every source is
        // busy, it takes the first source whose priority number is at least the request and then
        // moves to any busier source that IsLowerPriority ranks below it.
        for (int i = 0; i < audioPool.Count; ++i)
        {
            // With exclusive, any pool source already playing the same clip cancels the call and
            // returns null, so a cheer or boo never overlaps itself.
            if (exclusive && audioPool[i].isPlaying && audioPool[i].clip == clip)
                return null;

            // The source playing the one-off background clip is never reused for effects.
            if (audioPool[i] == userBackgroundSource)
                continue;

            // Example with all sources busy and a request of 128: A (priority 128, 2 s in) is
            // taken first, then B (priority 255) replaces it because 255 > 128, so B is cut off.
            // If every busy source had priority 1, none reaches 128 and the method returns null.
            if (!audioPool[i].isPlaying || ((result == null && audioPool[i].priority >= priority) || (result != null && result.isPlaying && IsLowerPriority(audioPool[i], result)) ))
            {
                result = audioPool[i];
            }
        }

        // A null result means nothing was free or stealable, and the sound is dropped without an
        // error.
        if (result != null)
        {
            result.clip = clip;
            result.priority = priority;
            result.loop = loop;
            result.pitch = pitch;
            // While muted, sounds still start but at volume 0, so they become audible when
            // MuteAudio restores the volume.
            result.volume = muted ? 0f : effectVolume;
            result.Play();
        } 
        return result;
    }

    /// <summary>
    /// A higher priority number loses. On a tie, the source further into its clip loses: at equal
    /// priority, 3.0 s played beats 0.5 s played, so the 3.0 s source gets replaced.
    /// </summary>
    private bool IsLowerPriority(AudioSource source, AudioSource source2)
    {
        if (source.priority == source2.priority)
            return source.time > source2.time;
        return source.priority > source2.priority;
    }

    /// <summary>
    /// Play the specified sound.
    /// </summary>
    /// <param name="clips">List of audio clip whose sound to play.</param>
    /// <param name="priority">Priority to use.  Higher priority means more likely to NOT get replaced when all sounds in use.</param>
    /// <param name="loop">Should the sound be looped.</param>
    public AudioSource PlaySound(List<AudioClip> clips, int priority = NormalPriority, bool loop = false, bool exclusive = false)
    {
        // Checks every clip in the list, so exclusive blocks the call if any variant is already
        // playing, not only the one about to be picked.
        if (exclusive)
        {
            for (int i = 0; i < audioPool.Count; ++i)
            {
                for (int j = 0; j < clips.Count; ++j)
                {
                    if (audioPool[i].isPlaying && audioPool[i].clip == clips[j])
                        return null;
                }
            }
        }
        // Range with integer bounds excludes the upper bound, so every index from 0 to Count-1 can
        // be picked; an empty list would make the indexer throw. The chosen clip is played with
        // its priority only, without the loop or exclusive flags.
        int id = UnityEngine.Random.Range(0, clips.Count);
        return PlaySound(clips[id], priority);
    }

    /// <summary>
    /// Calls that match the current state do nothing. Only pool and voice-over sources change here;
    /// the music is faded out or back in by _BackgroundLoop when it sees the flag.
    /// </summary>
    public void MuteAudio(bool mute = true, bool fade = true)
    {
        if (muted != mute)
        {
            if (!mute)
            {
                for (int i = 0; i < audioPool.Count; ++i)
                {
                    audioPool[i].volume = effectVolume;
                }
                for (int i = 0; i < voSources.Count; ++i)
                {
                    voSources[i].volume = effectVolume > 0 ? 1f : 0;
                }
            }
            else
            {
                for (int i = 0; i < audioPool.Count; ++i)
                {
                    audioPool[i].volume = 0f;
                }
                for (int i = 0; i < voSources.Count; ++i)
                {
                    voSources[i].volume = 0f;
                }
            }
            muted = mute;
            // The fade choice made here is remembered for the music fades that follow a mute
            // change.
            userBackgroundFade = (fade ? 0.5f : 0f);
        }
    }

    /// <summary>
    /// A null clip cancels the current one-off background clip and releases its data; a non-null
    /// clip takes effect only after its data has loaded. A null clip when none is set does nothing.
    /// </summary>
    public void PlayBackgroundClip(AudioClip clip = null, bool loop = false, float fade = 0.5f)
    {
        if (userBackgroundClip != null && clip == null)
        {
            userBackgroundClip.UnloadAudioData();
            userBackgroundClip = null;
        }
        else if (clip != null)
        {
            StartCoroutine(LoadBackgroundClip(clip, loop, fade));
        }
    }

    /// <summary>
    /// Waits frame by frame while the clip loads. A failed load is logged, and the coroutine still
    /// ends normally for the caller.
    /// </summary>
    private IEnumerator LoadClip(AudioClip clip)
    {
        clip.LoadAudioData();
        while (clip.loadState == AudioDataLoadState.Loading)
            yield return null;
        if (clip.loadState == AudioDataLoadState.Failed)
        {
            Debug.LogError("Failed to load " + clip);
            yield break;
        }
    }

    /// <summary>
    /// The three fields are set together only after loading ends, so _BackgroundLoop never sees a
    /// clip that is still loading.
    /// </summary>
    private IEnumerator LoadBackgroundClip(AudioClip clip, bool loop, float fade)
    {
        yield return LoadClip(clip);
        
        userBackgroundClip = clip;
        userBackgroundLoop = loop;
        userBackgroundFade = fade;
    }

    /// <summary>
    /// Same pattern as PlayBackgroundClip, but for the looping track that replaces bgm.
    /// </summary>
    public void ChangeBackgroundMusic(AudioClip backgroundMusic)
    {
        if (backgroundMusic == null && userBackgroundMusic != null)
        {
            userBackgroundMusic.UnloadAudioData();
            userBackgroundMusic = null;
        }
        else if (backgroundMusic != null)
        {
            StartCoroutine(LoadBackgroundMusic(backgroundMusic));
        }
    }
    
    private IEnumerator LoadBackgroundMusic(AudioClip backgroundMusic)
    {
        yield return LoadClip(backgroundMusic);
        userBackgroundMusic = backgroundMusic;
    }

    /// <summary>
    /// Matches on the assigned clip only, so it may return a source that has already stopped. Only
    /// the first match is returned.
    /// </summary>
    public AudioSource GetSourcePlayingClip(AudioClip clip)
    {
        for (int i = 0; i < audioPool.Count; ++i)
        {
            if (audioPool[i].clip == clip)
                return audioPool[i];
        }

        return null;
    }
    #endregion

    #region Audio FX
    /// <summary>
    /// Volume drops linearly from its starting level: with time 0.5 and a start of 0.4, it is 0.2
    /// at 0.25 s. A time of 0 skips the loop and silences at once.
    /// </summary>
    private IEnumerator FadeOut(AudioSource source, float time = 0.5f)
    {
        if (source == null)
            yield break;
        float original = source.volume;
        for (float elapsed = 0; elapsed < time; elapsed += Time.deltaTime)
        {
            source.volume = (1 - (elapsed / time)) * original;
            yield return null;
        }
        source.volume = 0;
    }

    /// <summary>
    /// Always rises to backgroundVolume rather than the volume the source had before its fade out.
    /// </summary>
    private IEnumerator FadeIn(AudioSource source, float time = 0.5f)
    {
        if (source == null)
            yield break;
        for (float elapsed = 0; elapsed < time; elapsed += Time.deltaTime)
        {
            source.volume = (elapsed / time) * backgroundVolume;
            yield return null;
        }
        source.volume = backgroundVolume;
    }
    #endregion

    #region Voice-Overs 
    /// <summary>
    /// Needs the opponent, combat, passive-skill and perk managers to exist already. Listeners that
    /// depend on the UI scene are attached later by DelayedAttachListeners.
    /// </summary>
    public void AttachListeners()
    {
        StartCoroutine(LoadVoiceClips());

        OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        OpponentManager.instance.OnOpponentVictory += OnOpponentVictory;

        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;
        CombatManager.instance.OnTeammateUsedSpecial += OnTeammateUsedSpecial;
        CombatManager.instance.OnPlayerAttack += OnPlayerAttack;
        CombatManager.instance.OnPlayerUsedSpecial += OnPlayerUsedSpecial;
        CombatManager.instance.OnTeammateRevived += OnTeammateRevived;
        CombatManager.instance.OnOpponentAttack += OnOpponentAttacked;

        PassiveSkillManager.instance.OnPassiveSkillUnlocked += OnPassiveSkillUnlocked;
        PerkManager.instance.OnPerkLeveledUp += OnPerkLeveledUp;

        StartCoroutine(DelayedAttachListeners());
    }

    /// <summary>
    /// Checks for the MainGUI scene every half second and leaves the loop through the break once it
    /// is loaded.
    /// </summary>
    private IEnumerator DelayedAttachListeners()
    {
        // We wait until all the canvases are loaded and loaded before actually attaching a few 
        // remaining listeners.
        bool readyToGo = false;
        while(!readyToGo)
        {
            var UIScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainGUI");
            if (UIScene.IsValid() && UIScene.isLoaded)
                break;
            yield return new WaitForSeconds(0.5f);
        }
        CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
        SceneSingleton<BottomMenu>.instance.OnTabChanged += OnTabChanged;    
        GameController.instance.OnPrestigeAnimationBegin += OnPrestigeAnimationBegin;
        // The snapshot taken here is the baseline that OnTabChanged compares against to find new
        // teammates.
        previousTeamComp = CombatManager.instance.GetTeammates();
    }

    /// <summary>
    /// Only records the change; the voice-over is chosen later in OnTabChanged.
    /// </summary>
    public void OnTeammatesChanged(IList<Teammate> tmts)
    {
        teamCompositionChanged = true;
    }

    /// <summary>
    /// Acts only when no bottom-menu tab is open, which suggests the player has just closed the
    /// menu.
    /// </summary>
    public void OnTabChanged(BottomMenu.Tab tab)
    {
        if (SceneSingleton<BottomMenu>.instance.ActiveTab() == BottomMenu.Tab.None)
        {
            if (teamCompositionChanged)
            {
                var currentTeamComp = CombatManager.instance.GetTeammates();
                var scores = new Dictionary<string, double>();
                for (int i = 0; i < currentTeamComp.Count; ++i)
                {                    
                    // New teammates score 100 plus their grade (a grade 3 newcomer gets 103);
                    // existing ones get -1. These are the scope scores passed to PlayVoiceOver.
                    if (previousTeamComp == null || !previousTeamComp.Contains(currentTeamComp[i]))
                        scores[currentTeamComp[i].Identifier] = 100 + currentTeamComp[i].Grade;
                    else
                        scores[currentTeamComp[i].Identifier] = -1;
                }

                // Falls back from a combination line to an appearance line and then a generic
                // coach line, stopping at the first one that plays.
                if(!PlayVoiceOver("team_combination", scores))
                {
                    if (!PlayVoiceOver("teammate_appearance", scores))
                        PlayVoiceOver("coach");
                }

                // The flag and baseline reset even when no line played, so the same change is not
                // announced twice.
                teamCompositionChanged = false;
                previousTeamComp = currentTeamComp;
            }
            else
            {
                PlayVoiceOver("coach");
            }
        }
    }

    public void OnOpponentKnockedOut(Opponent opp, double reward)
    {
        if (opp.IsBoss)
        {            
            PlaySound(ringBell, priority: AudioManager.NormalPriority);
            PlaySound(crowdCheers, priority: AudioManager.NormalPriority, exclusive: true);
            // The scope tells apart a full boss from a miniboss for the voice-over lookup.
            PlayVoiceOver("boss_victory", opp.OppType == Opponent.OpponentType.Boss ? "boss" : "miniboss");
        }
    }

    public void OnOpponentChanged(Opponent opp)
    {
        if (opp.IsBoss)
        {
            PlaySound(ringBell, priority: AudioManager.NormalPriority);
            PlayVoiceOver("boss_start", opp.OppType == Opponent.OpponentType.Boss ? "boss" : "miniboss");
        }
    }

    public void OnPassiveSkillUnlocked(PassiveSkill skill)
    {
        PlaySound(passiveSkillUnlockSounds);
    }

    public void OnTeammateKnockedOut(IAlliedCombatant tmt)
    {
        PlayVoiceOver("teammate_knocked_out", tmt.IsFemale ? "teammate_female" : "teammate_male");
        PlaySound(crowdBoos, exclusive: true);
    }

    public void OnOpponentVictory(Opponent opp)
    {
        PlaySound(crowdBoos, exclusive: true);
        PlayVoiceOver("boss_failure", opp.OppType == Opponent.OpponentType.Boss ? "boss" : "miniboss");
    }

    /// <summary>
    /// Tap sounds use the lowest priority so rapid taps give way to other effects when the pool is
    /// full.
    /// </summary>
    public void OnPlayerAttack(double dmg, bool wasCrit)
    {
        if (wasCrit)
            PlayVoiceOver("critical_hit", "player");

        PlaySound(tapSounds, priority: AudioManager.SpamPriority);
    }

    public void OnPlayerUsedSpecial(double dmg)
    {
        PlayVoiceOver("signature_used", "player");
        PlaySound(abilityRelease, priority: AudioManager.NormalPriority);
        PlaySound(crowdCheers, priority: AudioManager.NormalPriority, exclusive: true);
    }

    public void OnTeammateUsedSpecial(Teammate tmt, double dmg)
    {
        PlayVoiceOver("signature_used", tmt.Identifier);
        PlaySound(abilityRelease, priority: AudioManager.NormalPriority);
        PlaySound(crowdCheers, priority: AudioManager.NormalPriority, exclusive: true);
    }

    public void OnTeammateRevived(IAlliedCombatant tmt)
    {
        PlayVoiceOver("teammate_revived", tmt.Identifier);
    }

    public void OnPrestigeAnimationBegin()
    {
        PlaySound(cardUpgrade, priority: AudioManager.NormalPriority);
        PlaySound(pyro, priority: AudioManager.NormalPriority);
        PlaySound(crowdCheers, priority: AudioManager.NormalPriority, exclusive: true);
    }

    /// <summary>
    /// The scopes name the boss's gender and, when exactly one teammate was hit, that teammate's
    /// gender.
    /// </summary>
    public void OnOpponentAttacked(List<IAlliedCombatant> tmts, List<double> dmg)
    {
        var scopes = new Dictionary<string, double>() { { OpponentManager.instance.CurrentBoss.IsFemale ? "boss_female" : "boss_male", 0 } };

        if (tmts.Count == 1)
            scopes[tmts[0].IsFemale ? "teammate_female" : "teammate_male"] = 0;

        // The 1 s delay plays the line after the attack lands instead of on the same frame.
        StartCoroutine(PlayDelayedVO("boss_attack", 1f, scopes));
    }

    public void OnPerkLeveledUp(Perk Perk)
    {
        PlaySound(perkPointSpent);
    }

    #endregion

    #region Voice Over

    /// <summary>
    /// The line only plays if the usual checks in PlayVoiceOver still pass once the delay is over.
    /// </summary>
    private IEnumerator PlayDelayedVO(string eventId, float delay, Dictionary<string, double> scores)
    {
        yield return new WaitForSeconds(delay);
        PlayVoiceOver(eventId, scores);
    }

    /// <summary>
    /// Builds voiceOverClips from the voice_overs CSV, one VoiceOverClip per row, and registers
    /// each speaker as available.
    /// </summary>
    private IEnumerator LoadVoiceClips()
    {
        yield return CSVLoader.ReadCSVFromFileRoutine("voice_overs", (lineDict) =>
        {
            List<string[]> scopes = new List<string[]>();
            if (!string.IsNullOrEmpty(lineDict["scope"]))
            {
                // The scope column is split on commas, then each part on '+': "a+b,c" becomes
                // [["a","b"],["c"]]. An empty column gives an empty list.
                string[] rawScopes = lineDict["scope"].Split(',');
                for (int i = 0; i < rawScopes.Length; ++i)
                {
                    scopes.Add(rawScopes[i].Split('+'));
                }
            }

            // Numbers are parsed with the invariant culture so "0.5" reads the same on every
            // device locale; a malformed number or boolean throws.
            var vo = new VoiceOverClip(
                lineDict["file"], 
                lineDict["speaker_identifier"], 
                lineDict["situation_identifier"],
                scopes,
                lineDict["priority"],
                double.Parse(lineDict["chance_to_trigger"], CultureInfo.InvariantCulture),
                double.Parse(lineDict["rate_limit"], CultureInfo.InvariantCulture),
                bool.Parse(lineDict["only_on_main_canvas"]));
            List<VoiceOverClip> clips;
            // Creates the list the first time an event id appears, then appends each later row for
            // the same event.
            if (!voiceOverClips.TryGetValue(vo.eventId, out clips))
                voiceOverClips[vo.eventId] = clips = new List<VoiceOverClip>();
            clips.Add(vo);

            // Registering the speaker here lets PlayVoiceOver index speakerAvailability without a
            // missing-key exception.
            speakerAvailability[vo.speakerId] = DateTime.MinValue;
        });
    }

    /// <summary>
    /// Needs a free voice-over source and at least one eligible clip. It keeps clips whose score is
    /// not below the best seen so far, narrows them to the best score and one speaker, then picks
    /// one at random and rolls its trigger chance. It returns true only when a line actually
    /// starts.
    /// </summary>
    public bool PlayVoiceOver(string eventId, Dictionary<string, double> scopeScores = null)
    {
        if(debugVO) TLDebug.Log("**ATTEMPTING to play VO for event " + eventId);

        AudioSource source = null;
        // Only two voice-over sources exist, so at most two lines can overlap.
        for (int i = 0; i < voSources.Count; ++i)
        {
            if (!voSources[i].isPlaying)
            {
                source = voSources[i];
                break;
            }
        }

        if (source == null)
        {
            if (debugVO) TLDebug.Log("**ABORT: No audio sources avaialble");
            return false;           
        }

		List<VoiceOverClip> clips;
        if (!voiceOverClips.TryGetValue(eventId, out clips))
        {
            if (debugVO) TLDebug.Log("**ABORT: No clips for this action");
            return false;           
        }

        var possibleClips = new List<VoiceOverClip>();
        var highestScore = -1d;
        string oldestSpeaker = null;
        var sb = new StringBuilder("**Checking " + clips.Count + " possible clips at time " + DateTime.Now + "...\n");
        for (int i = 0; i < clips.Count; ++i)
        {
            var clip = clips[i];
            // A positive rate limit is the clip's own cooldown in seconds, and 0 uses the shared
            // MinSecondsBetweenRepeatVO; a negative value passes both checks.
            if ((clip.rateLimit > 0 && clip.lastPlayed.AddSeconds(clip.rateLimit) > DateTime.Now)
                || (clip.rateLimit == 0 && clip.lastPlayed.AddSeconds(ConfigManager.instance.MinSecondsBetweenRepeatVO) > DateTime.Now))
            {
                if(debugVO) sb.AppendLine(clip.file + ": Last played too recently: " + clip.lastPlayed + " with rate limit " + clip.rateLimit);
                continue;
            }

            // A speaker stays busy for the length of their last line, so one speaker never talks
            // over themselves.
            if (speakerAvailability[clip.speakerId] > DateTime.Now)
            {
                if (debugVO) sb.AppendLine(clip.file + ": Speaker " + clip.speakerId + " not available until: " + speakerAvailability[clip.speakerId]);
                continue;
            }
            
            // Clips flagged canvasOnly are skipped while any dialog is open.
            if (clip.canvasOnly && SceneSingleton<DialogManager>.instance.IsAnyDialogShowing())
            {
                if (debugVO) sb.AppendLine(clip.file + ": Requires canvas to be showing");
                continue;
            }

            var isHighPriority = clip.priority == "high";
            // High-priority clips ignore the shared cooldown; all others wait for nextVO.
            if (!isHighPriority && nextVO > DateTime.Now)
            {
                if (debugVO) sb.AppendLine(clip.file + ": Low priority and nextVO not until " + nextVO);
                continue;
            }

            // Negative scores exclude a clip; this is how OnTabChanged's -1 keeps existing
            // teammates from being announced.
            var score = clip.CalculateScore(scopeScores);
            if (score < 0 || score < highestScore)
            {
                if (debugVO) sb.AppendLine(clip.file + ": Score of " + score + " is less than " + highestScore);
                continue;
            }

            // On a tie, a different speaker who becomes free later than the current pick is
            // skipped, which favours speakers who have been idle longest.
            if (score == highestScore && clip.speakerId != oldestSpeaker && speakerAvailability[clip.speakerId] > speakerAvailability[oldestSpeaker])
            {
                if (debugVO) sb.AppendLine(clip.file + ": Speaker " + clip.speakerId + " available later than "+oldestSpeaker);
                continue;
            }

            if (debugVO) sb.AppendLine("ADDING " + clip.file + " with score " + score + " and speaker " + clip.speakerId);
            possibleClips.Add(clip);

            highestScore = score;
            oldestSpeaker = clip.speakerId;
        }

        if (debugVO) TLDebug.Log(sb.ToString());

        // The filter compares cachedScore and speaker against the final best. For example, A
        // (speaker x, score 5) is added and then B (speaker y, score 7): A is dropped because x is
        // not y.
        possibleClips.RemoveAll(c => c.cachedScore < highestScore || c.speakerId != oldestSpeaker);

        if (possibleClips.Count == 0)
        {
            if (debugVO) TLDebug.Log("**ABORT: No valid clips");
            return false;
        }

        var selectedClip = possibleClips.GetRandom();
        // Zero or negative probability always plays. With 0.25, a roll of 0.6 aborts without
        // touching any cooldown or timestamp.
        if (selectedClip.probability > 0 && UnityEngine.Random.value > selectedClip.probability)
        {
            if (debugVO) TLDebug.Log("**ABORT: Probability of " + selectedClip.probability);
            return false;
        }

        var audioClip = Singleton<BackendManager>.instance.LoadAsset<AudioClip>(selectedClip.file, false, true);
        if (audioClip == null)
        {
            if (debugVO) TLDebug.Log("**ABORT: Could not load asset");
            return false;
        }

        // With a 3 s clip and MinSecondsBetweenVO 5, other non-high-priority lines are blocked for
        // 8 s and this speaker for 3 s.
        nextVO = DateTime.Now.AddSeconds(audioClip.length + ConfigManager.instance.MinSecondsBetweenVO);
        selectedClip.lastPlayed = DateTime.Now;
        speakerAvailability[selectedClip.speakerId] = DateTime.Now.AddSeconds(audioClip.length);

        source.clip = audioClip;
        source.Play();

        // The clip is released once playback is over; see UnloadVOAsset.
        StartCoroutine(UnloadVOAsset(audioClip, source));

        if (debugVO) TLDebug.Log("**PLAYING " + selectedClip.file + ": Next VO at " + nextVO);

        return true;
    }

    /// <summary>
    /// Wraps one scope name with score 0 for events that identify a single speaker or situation.
    /// </summary>
    public bool PlayVoiceOver(string eventId, string scope)
    {
        return PlayVoiceOver(eventId, new Dictionary<string, double>() { { scope, 0 } });
    }

    /// <summary>
    /// Waits the clip's length, then keeps waiting while the source is still playing it.
    /// </summary>
    private IEnumerator UnloadVOAsset(AudioClip clip, AudioSource source)
    {        
        yield return new WaitForSeconds(clip.length);
        // The source is cleared only if it still holds this clip, so a newer line on the same
        // source is left alone before the asset is unloaded.
        while (source.clip == clip && source.isPlaying)
            yield return null;
        if (source.clip == clip && !source.isPlaying)
            source.clip = null;
        if (debugVO) TLDebug.Log("**UNLOADING " + clip.name);
        Resources.UnloadAsset(clip);
    }

    #endregion
}
