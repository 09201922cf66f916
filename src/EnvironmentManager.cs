/*
 * Tracks which arena, colour slot and feature value the environment is on, keeping each in a
 * RandomNoRepeat instance and mirroring the colour as previous, current and next indices. Values
 * are restored from and written to the save state through SaveManager events once
 * AttachSaveListeners has been called. RandomizeEnvironment advances them when a qualifying boss
 * is knocked out, and OnPrestige resets them. The sprite and tint components read
 * GetEnvironmentColorIndex to pick their per-colour entries.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using IdleEngine.Models;
using IdleEngine.Modules;
using Image = UnityEngine.UI.Image;

public class EnvironmentManager : Singleton<EnvironmentManager>
{
	public enum EnvironmentID
	{
		/// <summary>
		/// TotalArenas is a count, not an arena: it sizes _arenaRandomizer, so new arenas go above
		/// it.
		/// </summary>
		Arena1,
        Arena2,
        Arena3,
        Arena4,
		TotalArenas,
	}


    [Flags]
    public enum Feature
    {
        None   = 0,
        Cage   = (1 << 0),
    }

    /// <summary>
    /// Sprite and colour arrays in EnvironmentSprite and EnvironmentTint are sized from this value
    /// and indexed by GetEnvironmentColorIndex.
    /// </summary>
    public const int ENVIRONMENT_COLOR_COUNT_V2 = 6;

    /// <summary>
    /// Counts every enum name, None included, so with None and Cage this is 2.
    /// </summary>
    private static readonly int FEATURE_BITS = Enum.GetNames(typeof(Feature)).Length;

	public int PreviousColorIndex { get; protected set; }
	public int CurrentColorIndex { get; protected set; }
	public int NextColorIndex { get; protected set; }

	private RandomNoRepeat _arenaRandomizer = new RandomNoRepeat( (int)EnvironmentID.TotalArenas);
	private RandomNoRepeat _colorRandomizer = new RandomNoRepeat( ENVIRONMENT_COLOR_COUNT_V2 );
    /// <summary>
    /// GetFeatureActive compares this randomizer's value directly with Feature values, so 0 reads
    /// as None and 1 as Cage.
    /// </summary>
    private RandomNoRepeat _featureRandomizer = new RandomNoRepeat(FEATURE_BITS);

	private const string ARENA_INDEX_KEY   = "current_arena";
	private const string PREVIOUS_COLOR_INDEX_KEY = "previous_arena_color";
	private const string COLOR_INDEX_KEY = "current_arena_color";
	private const string NEXT_COLOR_INDEX_KEY = "next_arena_color";
    private const string FEATURE_INDEX_KEY = "current_arena_features";

	protected override void Awake()
	{
		base.Awake();
	}

    private void Start()
    {
        OpponentManager.instance.OnOpponentKnockedOut += RandomizeEnvironment;
    }

	/// <summary>
	/// Outside code must call this; until it does, loading and saving a state leave this manager
	/// untouched.
	/// </summary>
	public void AttachSaveListeners()
	{
		SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
	}
	
	public void LoadFromSaveState( ISaveState saveState )
	{
        // NextColorIndex defaults to -1, which marks that no next colour was saved; it is rebuilt
        // below.
        PreviousColorIndex = saveState.ValueOrDefault<int>(PREVIOUS_COLOR_INDEX_KEY, 1);
        CurrentColorIndex = saveState.ValueOrDefault<int>(COLOR_INDEX_KEY, 0);
        NextColorIndex = saveState.ValueOrDefault<int>(NEXT_COLOR_INDEX_KEY, -1);

        // An out-of-range previous index falls back to 1; with 6 colours, a saved 7 becomes 1.
        if (PreviousColorIndex < 0 || PreviousColorIndex >= ENVIRONMENT_COLOR_COUNT_V2)
        {
            PreviousColorIndex = 1;
        }

		if ( ( CurrentColorIndex == -1 ) || ( PreviousColorIndex >= ENVIRONMENT_COLOR_COUNT_V2 ) )
		{
			CurrentColorIndex = 0;
		}

		int arenaValue = saveState.ValueOrDefault<int>( ARENA_INDEX_KEY, 0 );
        int featureValue = saveState.ValueOrDefault<int>(FEATURE_INDEX_KEY, 0);
		_arenaRandomizer.SetLastValue( arenaValue );
        _featureRandomizer.SetLastValue(featureValue);

		// The restored current and next values seed the colour randomizer, so a saved upcoming
		// colour carries across a reload.
		_colorRandomizer.SetLastValue( CurrentColorIndex );
		_colorRandomizer.SetNextValue( NextColorIndex );

		if ( NextColorIndex == -1 )
		{
			NextColorIndex = _colorRandomizer.PeekNextValue();
		}
    }

	/// <summary>
	/// Arena, colour and feature are stored as the randomizers' last values, and the next colour is
	/// peeked again rather than read from NextColorIndex.
	/// </summary>
	public void SaveToSaveState( ISaveState saveState )
	{
		saveState.SetValue( ARENA_INDEX_KEY, _arenaRandomizer.lastValue );
		saveState.SetValue( COLOR_INDEX_KEY, _colorRandomizer.lastValue );
        saveState.SetValue(FEATURE_INDEX_KEY, _featureRandomizer.lastValue);

        saveState.SetValue( NEXT_COLOR_INDEX_KEY, _colorRandomizer.PeekNextValue() );
        saveState.SetValue( PREVIOUS_COLOR_INDEX_KEY, PreviousColorIndex );
	}

    /// <summary>
    /// Triggered when an opponent is defeated, determines if the environment should change
    /// </summary>
    /// <param name="opponent"></param>
    /// <param name="reward"></param>
	public void RandomizeEnvironment( Opponent opponent, double reward )
    {
		// Only a boss at a stage where Stage mod EnvironmentBatchCount is 1 qualifies; with a
		// batch count of 5 that is stages 1, 6, 11 and so on.
		if( opponent.IsBoss && ( OpponentManager.instance.Stage % ConfigManager.instance.EnvironmentBatchCount ) == 1 )
		{
			RandomizeEnvironment();
		}
	}

    /// <summary>
    /// Randomize and move the environment onto the next one
    /// </summary>
	public void RandomizeEnvironment()
	{
		// Read before advancing, so it holds the colour being left.
		PreviousColorIndex = _colorRandomizer.lastValue;

		_arenaRandomizer.GetNextValue();
		_colorRandomizer.GetNextValue();
        _featureRandomizer.GetNextValue();

        // The current colour is read back after the advance, and the next one is only peeked, not
        // consumed.
        CurrentColorIndex = _colorRandomizer.lastValue;
		NextColorIndex = _colorRandomizer.PeekNextValue();
    }


    public int GetEnvironmentColorIndex()
    {
        // The modulo keeps the result inside arrays of ENVIRONMENT_COLOR_COUNT_V2 entries; for
        // example, 7 maps to 1.
        return _colorRandomizer.lastValue % ENVIRONMENT_COLOR_COUNT_V2;
    }

	public bool GetFeatureActive( Feature feature )
	{
		// This is an equality test, not a bit test, so it is true only when the stored value
		// equals that single feature; Feature.None is true when the value is 0.
		return (_featureRandomizer.lastValue == (int)feature);
	}
	
	public bool GetEnvironmentActive( EnvironmentID env )
	{
		return (_arenaRandomizer.lastValue == (int)env);
	}
	
	
	public void OnPrestige()
	{

		// Arena, feature and colour return to 0 with no pending next value (-1), and the colour
		// indices return to their load defaults.
		_arenaRandomizer.SetLastValue( 0 );
		_arenaRandomizer.SetNextValue( -1 );

        _featureRandomizer.SetLastValue(0);
        _featureRandomizer.SetNextValue(-1);

        _colorRandomizer.SetLastValue( 0 );
		_colorRandomizer.SetNextValue( -1 );

		PreviousColorIndex = 1;
		CurrentColorIndex = 0;
        NextColorIndex = _colorRandomizer.PeekNextValue();
	}
}
