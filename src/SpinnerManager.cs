/*
 * Tracks the spinner reward boost, finding it among the BoostManager's "bonus_knockout_cash"
 * boosts by identifier prefix and caching it. It replaces, raises or cancels that boost, keeping
 * GameManager's savable boost list in step, and notifies OnSpinnerBoostUpdated with the boost, or
 * with null after a cancel. It also prices spinner upgrades from inventory and config values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

public class SpinnerManager : Singleton<SpinnerManager>
{
    Boost runningBoost; // keep a reference so we don't have to iterate the whole list of boosts to see if any is running at any given time
    public List<Package> spinnerIAPs;
    public Package relevantSpinnerIAP;

    public const string SPINNER_UPGRADE_CATEGORY = "spinner_upgrade";
    public const string SPINNER_UPGRADE_ITEM = "item_spinner_upgrade";

    public const string SPINNER_BOOST_PREFIX = "spinner-boost";
    public Action<Boost> OnSpinnerBoostUpdated;

    //INITIALIZATION
    void Start()
    {
        spinnerIAPs = Singleton<InventoryManager>.instance.PackagesByCategory( SPINNER_UPGRADE_CATEGORY );
        runningBoost = GetRunningBoost();
    }

    void Update()
    {
    }

    public Boost GetRunningBoost()
    {
        // A cached boost whose time has run out is cleared, and null is returned for this call
        // without searching for another.
        if(runningBoost != null && runningBoost.TimeRemaining() < 0 )
        {
            TLDebug.Log("Running boost is now expired");
            runningBoost = null;
            return null;
        }

        if(runningBoost != null)
        {
            return runningBoost;
        }

        Constant boostConstant = Singleton<BoostManager>.instance.GetConstant( "bonus_knockout_cash" );
        if(boostConstant == null || boostConstant.Boosts == null)
        {
            return null;
        }

        // The first boost whose identifier starts with the prefix is cached and returned.
        for( int i = 0; i < boostConstant.Boosts.Count; ++i )
        {
            Boost boost = boostConstant.Boosts[i];
            if(boost.Identifier.StartsWith( SPINNER_BOOST_PREFIX ))
            {
                runningBoost = boostConstant.Boosts[i];
                break;
            }
        }

        return runningBoost;
    }

    //returns whether the spinner has been spun in the past, and the rewards is still not over
    public bool BoostRunning()
    {
        // With a cached boost, this tests its remaining time directly and leaves the cache as is;
        // otherwise it falls back to the search.
        if(runningBoost != null)
        {
            return runningBoost.TimeRemaining() > 0;
        }

        return GetRunningBoost() != null;
    }

    public void CancelBoost()
    {
        if(runningBoost != null)
        {
            Singleton<GameManager>.instance.savableBoosts.Remove( runningBoost );
            // Elapsed time is set equal to the duration before BoostManager cancels it. The cache
            // is then cleared, so later lookups search again.
            runningBoost.TimeElapsed = runningBoost.Duration;
            Singleton<BoostManager>.instance.CancelBoost( runningBoost );
            runningBoost = null;

            if(OnSpinnerBoostUpdated != null) {
                OnSpinnerBoostUpdated.Invoke( null );
            }
        }
    }

    //replaces any running spinner boost with a new one built from the won slot value
    public void CreateWinningBoost( double slotValue, int index )
    {
        if(runningBoost != null)
        {
            CancelBoost();
        }

        // A slot value of 3.0 gives a boost amount of 2.0, so a value of 1.0 adds nothing.
        double boostAmount = slotValue - 1.0;
        // Duration comes from the "spinner_duration" constant, with 2 × 60 × 60 = 7200 passed as
        // the default.
        var durationFloat = (float)Singleton<BoostManager>.instance.GetConstantValue( "spinner_duration",  2.0 * 60.0 * 60.0 );
        Boost spinnerBoost = new Boost( boostAmount, "bonus_knockout_cash", durationFloat );
        spinnerBoost.Category = "Spinner";
        // Produces "spinner-boost-<index>-" followed by the current time text, so index 3 gives
        // "spinner-boost-<3>-…". The leading prefix is what GetRunningBoost matches.
        spinnerBoost.Identifier = string.Format( "{2}-<{0}>-{1}", index,  DateTime.Now.ToString(), SPINNER_BOOST_PREFIX );
        spinnerBoost.ClearOnPrestige = false;
        spinnerBoost.DoNotSave = false;

        Singleton<BoostManager>.instance.RunBoost( spinnerBoost );
        runningBoost = spinnerBoost;

        Singleton<GameManager>.instance.savableBoosts.Add( runningBoost );
        Singleton<SaveManager>.instance.Save( true );

        if(OnSpinnerBoostUpdated != null) {
            OnSpinnerBoostUpdated.Invoke( runningBoost );
        }
    }

    public void IncreaseRunningBoost( double increase )
    {
        var _runningBoost = runningBoost;
        if(_runningBoost == null)
        {
            return;
        }
        // Adds to the cached boost's amount in place; with no cached boost, nothing changes and no
        // event fires.
        _runningBoost.Amount += increase;
        if(OnSpinnerBoostUpdated != null) {
                OnSpinnerBoostUpdated.Invoke( runningBoost );
        }
    }

    public double GemCostOfSpinnerUpgrade()
    {
        // Cost triples per owned level, not counting pending items: with a base of 10 and 2 owned,
        // it is 3^2 × 10 = 90. At or above the configured maximum, it returns 1e7 instead.
        double currentSpinnerUpgradeLevel = Singleton<InventoryManager>.instance.InventoryOfItem( SPINNER_UPGRADE_ITEM, includePending:false );
        if(currentSpinnerUpgradeLevel >= MaxSpinnerUpgrades())
        {
            return 1e7;
        }
            double cost = System.Math.Pow( 3.0, currentSpinnerUpgradeLevel ) * Singleton<ConfigManager>.instance.BaseSpinnerUpgradeCost;
        return cost;
    }

    public int MaxSpinnerUpgrades()
    {
        return Singleton<ConfigManager>.instance.MaxSpinnerUpgrades;
    }

    public int OwnedSpinnerUpgrades()
    {
        // Counts lifetime inventory, truncated to int, while the cost above uses current
        // inventory.
        return (int)Singleton<InventoryManager>.instance.LifetimeInventoryOfItem( SPINNER_UPGRADE_ITEM );
    }
}
