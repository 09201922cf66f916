/*
 * Exports save states and writes them to disk on a background thread started in Start. Serialize
 * only stores the latest state and path under the lock. The worker polls about every millisecond,
 * exports dict and string inside the lock and publishes them as _completedSave, then writes the
 * string with BinaryFormatter outside it. OnDestroy requests a stop and joins. The loop checks the
 * flag only after a pass, so a state picked up in that pass is still written.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

using IdleEngine.Modules;
using IdleEngine.Models;

public class SaveStateAsyncSerializer : Singleton<SaveStateAsyncSerializer>
{
	private struct SaveData
	{
		public ISaveState saveState;
		public Dictionary<string, string> serializedDict;
		public string serializedStr;

		public SaveData(ISaveState saveState, Dictionary<string, string> dict, string s)
		{
			this.saveState = saveState;
			this.serializedDict = dict;
			this.serializedStr = s;
		}

		public bool isValid
		{
			get {
				// A default struct has a null string, so this stays false until the worker's first
				// export, and it turns true before the file write.
				return serializedStr != null;
			}
		}
	}

	private Thread _workerThread;

	private static readonly BinaryFormatter _formatter = new BinaryFormatter();

	private ISaveState _pendingSave;
	private string _localPath;
	private SaveData _completedSave;

	private object _lock = new object();

	private volatile bool _stopRequested;

	// Use this for initialization
	void Start () 
	{
		_workerThread = new Thread(SerializeSave);
		_workerThread.Start();
	}

	void OnDestroy()
	{
		if(_workerThread != null)
		{
			_stopRequested = true;
			_workerThread.Join();
		}
	}

	public void Serialize(ISaveState saveState, string localPath)
	{
		lock(_lock)
		{
			// Overwrites any state not yet picked up, so only the newest is written.
			_pendingSave = saveState;
			_localPath = localPath;
		}
	}

	public bool IsLastSaveDoneSerializing()
	{
		return _completedSave.isValid;
	}

	public Dictionary<string, string> LastSaveAsDict()
	{
		return _completedSave.serializedDict;
	}

	public string LastSaveAsString()
	{
		return _completedSave.serializedStr;
	}

	private void SerializeSave()
	{
		while(true)
		{
			ISaveState saveStateToSerialize = null;
			Dictionary<string, string> dictToSerialize = null;
			string strToSerialize = null;

			//fetch state from main thread
			lock(_lock)
			{
				if(_pendingSave != null)
				{

					saveStateToSerialize = _pendingSave;
					dictToSerialize = saveStateToSerialize.ExportToDict();
					strToSerialize = saveStateToSerialize.ExportToString();

					_completedSave = new SaveData(saveStateToSerialize, dictToSerialize, strToSerialize);

					_pendingSave = null;
				}
			}

			//serialize on worker thread
			if(strToSerialize != null)
			{
                using (FileStream stream = new FileStream(_localPath, FileMode.Create))
                {
                    _formatter.Serialize(stream, strToSerialize);
				}
			}

			if(_stopRequested)
			{
				break;
			}

			Thread.Sleep(1);
		}
	}
}
