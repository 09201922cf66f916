/*
 * Loads the config through its own coroutine into a new data folder and checks the values read
 * from the data files: threshold table lookups, defaults kept for missing keys, and numbers that
 * parse the same under a locale with a comma as the decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Modules;
using UnityEngine;
using Xunit;

public class ConfigTests
{
    static ConfigManager LoadConfig()
    {
        // The engine loop is reset and a new persistent folder is set before loading, so nothing
        // saved by an earlier test is read.
        EngineLoop.Reset();
        Application.persistentDataPath = TestGame.NewFolder();
        Coroutine load = ConfigManager.instance.StartCoroutine(ConfigManager.instance.LoadData());
        bool done = false;
        // A Coroutine handle has no completion flag, so a second coroutine yields on the load and
        // then sets one for RunUntil to wait on.
        ConfigManager.instance.StartCoroutine(WaitFor(load, () => done = true));
        TestGame.RunUntil(() => done);
        return ConfigManager.instance;
    }

    static System.Collections.IEnumerator WaitFor(Coroutine load, System.Action done)
    {
        yield return load;
        done();
    }

    [Fact]
    public void ThresholdTablesGiveTheRowReachedAndTheNextOne()
    {
        ConfigManager config = LoadConfig();

        // config.json: level_cost_thresholds [[50, 1.5], [100, 2.5], [200, 4]]
        Assert.Equal(new KeyValuePair<int, double>(0, 1.0), config.CurrentLevelCostThreshold(49));
        Assert.Equal(new KeyValuePair<int, double>(50, 1.5), config.CurrentLevelCostThreshold(50));
        Assert.Equal(new KeyValuePair<int, double>(100, 2.5), config.NextLevelCostThreshold(50));
        Assert.Null(config.NextLevelCostThreshold(200));
    }

    [Fact]
    public void MissingKeysKeepTheCodeDefaultsAndSlotsFollowTheFile()
    {
        ConfigManager config = LoadConfig();

        Assert.Equal(10, config.MatchesPerStage);
        Assert.Equal(5, config.StagesPerBoss);
        Assert.Equal(6, config.MaxGrade());
        Assert.Equal(400, config.GetFragmentCostForGrade(9));
        Assert.Equal(10, config.GetMinLevelForSlot(1));
    }

    [Fact]
    public void UnderACommaDecimalLocaleTheDataFilesReadAsElsewhere()
    {
        Func<double[]> read = () =>
        {
            TestGame.Boot();
            return new[]
            {
                // teammates.csv: level_cost_exp 1.075; constants.csv: min_value -0.9
                TeammateManager.instance.TeammateForIdentifier("enzo_amore").LevelUpgradeCost(10),
                BoostManager.instance.GetConstant("lower_briefcase_time").MinValue,
            };
        };
        // The values are read once under the current culture and again after a reboot under a
        // culture with the decimal and group separators swapped; equal results show the data files
        // are parsed independently of the current culture.
        double[] expected = read();
        CultureInfo before = CultureInfo.CurrentCulture;
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            Assert.Equal(expected, read());
        }
        finally
        {
            // Restored in finally, so a failed assertion does not leave the comma culture in place
            // for later tests.
            CultureInfo.CurrentCulture = before;
        }
    }
}
