/*
 * Ties the Noah instance to the app lifecycle. Debug mode is turned off on wake, and it connects
 * with fixed app ID, key and action ID only when InitializeNoah is called. It is suspended and
 * resumed around app pauses, and suspended then closed on destroy.
 */
using UnityEngine;

using NoahUnity;

public class NoahPassManager : Singleton<NoahPassManager>
{
	private const string APP_ID = "NOAH_APP_ID_PLACEHOLDER";
	private const string SECRET_KEY = "NOAH_SECRET_KEY_PLACEHOLDER";

	private const string ACTION_ID = "NOAH_ACTION_ID_PLACEHOLDER";
	private const string STORE_ID = "";

	protected override void Awake()
	{
		base.Awake();
		Noah.Instance.SetDebugMode(false);
	}

	public void InitializeNoah()
	{
		Noah.Instance.Connect(APP_ID, SECRET_KEY, ACTION_ID);
	}

	void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			Noah.Instance.Suspend();
		}
		else
		{
			Noah.Instance.Resume();
		}
	}
	
	void OnDestroy() 
	{
        Noah.Instance.Suspend();
        Noah.Instance.Close();
	}
}
