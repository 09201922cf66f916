/*
 * Applies and persists the graphics quality level through Unity's QualitySettings and PlayerPrefs.
 * Awake restores the saved level; when none is saved, it picks index 0 on weak hardware and the
 * highest index otherwise. SetQualityLevel saves each change, then notifies OnQualityChanged
 * subscribers.
 */
using UnityEngine;

public class GraphicsSettingsManager : Singleton<GraphicsSettingsManager>
{
	private const string QUALITY_PREF_KEY = "GfxQualityLevel";

	public delegate void GraphicsQualityChangedCallback(int qualityLevel);

	public GraphicsQualityChangedCallback OnQualityChanged;

	// Quality level indexes, in the order of QualitySettings.names.
	public static class QualityLevel
	{
		public const int Low = 0;
		public const int Medium = 1;
		public const int High = 2;
	}

	public string[] qualityNames
	{
		get
		{
			return QualitySettings.names;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// With three quality names and capable hardware, the default is 3 - 1 = 2.
		QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("GfxQualityLevel", IsShittyDevice() ? 0 : (GetQualityLevelCount() - 1)));
	}

	public int GetQualityLevel()
	{
		return QualitySettings.GetQualityLevel();
	}

	public int GetQualityLevelCount()
	{
		return QualitySettings.names.Length;
	}

	public void SetQualityLevel(int level)
	{
		QualitySettings.SetQualityLevel(level);
		PlayerPrefs.SetInt("GfxQualityLevel", level);
		PlayerPrefs.Save();
		if (OnQualityChanged != null)
		{
			OnQualityChanged(level);
		}
	}

	public void CycleQualityLevel()
	{
		int qualityLevel;
		// Low jumps to the highest index and any other level drops to Low, so cycling never lands
		// on a middle level.
		if (QualitySettings.GetQualityLevel() == QualityLevel.Low)
		{
			qualityLevel = GetQualityLevelCount() - 1;
		}
		else
		{
			qualityLevel = QualityLevel.Low;
		}
		SetQualityLevel(qualityLevel);
	}

	/// <summary>
	/// Caches the hardware verdict after the first query.
	/// </summary>
	private static bool? isShitty;

	public static bool IsShittyDevice()
	{
		if (!isShitty.HasValue)
		{
			isShitty = IsShittyAndroidDevice();
		}
		return isShitty.Value;
	}

	private static bool IsShittyAndroidDevice()
	{
		// Two or fewer cores, under 800 MB of memory or a shader level below 30 mark the device
		// weak.
		if (SystemInfo.processorCount <= 2 || SystemInfo.systemMemorySize < 800 || SystemInfo.graphicsShaderLevel < 30)
		{
			return true;
		}
		string operatingSystem = SystemInfo.operatingSystem;
		int length = operatingSystem.IndexOf("API-") + "API-".Length;
		int result;
		// The two characters after "API-" are parsed as the Android API level; a value below 21
		// counts as weak.
		if (int.TryParse(operatingSystem.Substring(length, 2), out result) && result < 21)
		{
			return true;
		}
		if (SystemInfo.processorFrequency < 1100)
		{
			return true;
		}
		return false;
	}
}
