using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab.Json;

using IdleEngine.Models;

namespace IdleEngine.Modules
{ 
    public class SaveManager : Singleton<SaveManager>
    {
        public const string GeneralBucket = "general";
        public const string TeammateBucket = "teammate_data";
        public const string ItemLogBucket = "item_log";
        public const string LiveEventBucket = "live_events";
        /// <summary>
        /// Called when the game is starting to load from a save state
        /// </summary>
        public System.Action<ISaveState> OnSaveStateLoadStarted;

        /// <summary>
        /// Rather than writing to OnSaveStateLoadStarted, you can ensure a method fires last by writing to OnSaveStateLoadLateLoad.
        /// </summary>
        public System.Action<ISaveState> OnSaveStateLoadLateLoad;

        /// <summary>
        /// Called when the game has finished loading from a save state
        /// </summary>
        public System.Action<ISaveState> OnSaveStateLoadFinished;

        /// <summary>
        /// Called right before the game saves to a save state
        /// </summary>
        public System.Action<ISaveState> OnSaveStateSaveStarted;

        /// <summary>
        /// Called right after the game has finished saving to a save state
        /// </summary>
        public System.Action<ISaveState> OnSaveStateSaveFinished;

        private float lastSaveTime;
        private bool  isNormalSavePending = false;
        private bool  isImportantSavePending = false;
        /// <summary>
        /// Seconds after the last save before a queued normal save may run.
        /// </summary>
        private const float NORMAL_SAVE_COOLDOWN = 10.0f;
        /// <summary>
        /// Saves requested with now=true wait only this long.
        /// </summary>
        private const float IMPORTANT_SAVE_COOLDOWN = 0.25f;
        
        /// <summary>
        /// Property the retains the current save state.
        /// </summary>
        public ISaveState SaveState { get; set; }

        /// <summary>
        /// Property that returns if the loading finished callback has been called.
        /// </summary>
        public bool LoadingFinished { get; protected set; }

        /// <summary>
        /// Property that returns if the save manager is loading.
        /// </summary>
        public bool IsLoading { get; protected set; }

        /// <summary>
        /// Property that returns if the save manager is saving.
        /// </summary>
        public bool IsSaving { get; protected set; }

        /// <summary>
        /// Updates the save manager when our cooldowns have passed
        /// </summary>
        private void Update()
        {
            // The pending flags are cleared only inside DoSave, so this retries every frame until
            // a save actually starts.
            if (   (isImportantSavePending && Time.time > lastSaveTime+IMPORTANT_SAVE_COOLDOWN)
                || (isNormalSavePending    && Time.time > lastSaveTime+NORMAL_SAVE_COOLDOWN))
            {
                StartCoroutine(DoSave());
            }
        }


        // Your time, straight from the backend
        /// <summary>
        /// Returns the time the database gave us
        /// </summary>
        public DateTime? AdminTime { get; protected set; }

        /// <summary>
        /// Loads an admin message, useful for telling the user certain things.
        /// </summary>
        public string AdminMessage { get; set; }

        /// <summary>
        /// Gifts certain amounts of specified items to the player
        /// </summary>
        public Dictionary<string, double> AdminGrants { get; protected set; }

        private void OnApplicationPause(bool isPaused)
        {
            if (isPaused)
            {
                // Save entirely synchronously, since we may not get another frame after
                StartCoroutine(DoSave(true));
            }
        }

        /// <summary>
        /// Load the game state from the backend or disk based on priority.
        /// </summary>
        public void Load()
        {
            // Guards against reentrant loads while callbacks are still running.
            if (IsLoading)
            {
                return; // Loading in process...
            }

            IsLoading = true;
            LoadingFinished = false;

            bool useCloud = UseCloudBackend();

            if (useCloud)
            {
                // Always check for admin edits from the master save
                Dictionary<string, UserDataRecord> result = BackendManager.instance.playfabUserData;
                // Admin edits are applied before the local save is read, so a reset or restore
                // changes the disk files that LoadLocalSave then reads.
                if (result != null && result.ContainsKey("admin_edits"))
                {
                    LoadAdminEdits(result);
                }

                // Load the local save to find our best start date for the game.
                // If we don't have a current save, we just rely on the remote save.
                LoadLocalSave();
                // The local save loads first so its timestamp can be compared with the remote
                // save.
                DateTime? localSaveDate = SaveState.GetTimeStamp();

                // Now we load the master save
                ISaveState masterSave = SaveState.CreateEmptyCopy();
                if (result != null)
                {
                    masterSave.ImportFromDict(result);
                }
                DateTime? masterSaveDate = masterSave.GetTimeStamp();

                // Resolve which is save we want to use
                if (masterSaveDate != null)
                {
                    TLDebug.Log("Found remote save, loading...");

                    // Overrides take priority over timestamps; ClearSave and RestoreSave set the
                    // local one.
                    if (PlayerPrefs.GetInt("localOverride") == 1)
                    {
                        TLDebug.Log("Savegame local override -- choosing local");

                        // A fresh timestamp makes the kept local save the newer one at the next
                        // cloud save.
                        SaveState.SetTimeStamp(BackendManager.instance.GetTime());
                        SaveLocalSave(true);

                        // Clear the override so this only happens once
                        PlayerPrefs.DeleteKey("localOverride");
                    }
                    else if (PlayerPrefs.GetInt("remoteOverride") == 1)
                    {
                        TLDebug.Log("Savegame local override -- choosing remote");

                        SaveState = masterSave;
                        SaveLocalSave(true);

                        // Clear the override so this only happens once
                        PlayerPrefs.DeleteKey("remoteOverride");
                    }
                    else
                    {
                        // Gaps under one second count as equal and keep the local save.
                        if (localSaveDate != null && (localSaveDate.Value).Subtract(masterSaveDate.Value).TotalSeconds >= 1)
                        {
                            TLDebug.Log(string.Format("Savegame conflict -- Local: {0} Remote: {1} -- choosing local", 
							                          localSaveDate.Value.ToString("O"), masterSaveDate.Value.ToString("O")));
                        }
                        else if (localSaveDate != null && (masterSaveDate.Value).Subtract(localSaveDate.Value).TotalSeconds >= 1)
                        {
                            TLDebug.Log(string.Format("Savegame conflict -- Local: {0} Remote:  -- choosing remote", 
							                          localSaveDate.Value.ToString("O"), masterSaveDate.Value.ToString("O")));

                            SaveState = masterSave;

                        }
                        else if (localSaveDate != null)
                        {
                            TLDebug.Log("No savegame conflict. Loading from disk...");
                        }
                        else
                        {
                            TLDebug.Log("No savegame conflict. Loading from remote...");
                            SaveState = masterSave;
                        }
                    }
                }
                else
                {
                    TLDebug.Log("No remote save, loading...");
                }

                // Listeners receive whichever save state was chosen above.
                FinishLoading();

                // Grant any admin edits last, and specifically after OnLoad occurs.
                if (AdminGrants != null)
                {
                    GrantAdminEdits();
                }

            }
            else
            {
                LoadLocalSave();
                FinishLoading();
            }
        }

        private void FinishLoading()
        {
            // Call load callback to anyone waiting to load from this saveState.
            if (OnSaveStateLoadStarted != null)
            {
                // Listeners run in the order started, late load, finished, letting late loaders
                // depend on everything loaded before them.
                OnSaveStateLoadStarted(SaveState);
            }
            if (OnSaveStateLoadLateLoad != null)
            {
                OnSaveStateLoadLateLoad(SaveState);
            }
            if (OnSaveStateLoadFinished != null)
            {
                OnSaveStateLoadFinished(SaveState);
            }

            LoadingFinished = true;
            IsLoading = false;
        }

        /// <summary>
        /// Handles loading admin databases to our save
        /// </summary>
        /// <param name="result"></param>
        private void LoadAdminEdits(Dictionary<string, UserDataRecord> result)
        {
            TLDebug.Log("Found admin edits...");

            string rawDB = result["admin_edits"].Value;
            object db;
            if (PlayFab.Json.PlayFabSimpleJson.TryDeserializeObject(rawDB, out db))
            {
                // Set whenever the admin JSON parses, even if the edits are older than those
                // already applied.
                BackendManager.instance.clearAdminEdits = true;

                DateTime timestamp;
                IDictionary<string, object> decodeddb = db as IDictionary<string, object>;

                DateTime lastAdminEdits = DateTime.MinValue;
                string lastEditsString = PlayerPrefs.GetString("lastAdminEdits");
                if (!string.IsNullOrEmpty(lastEditsString) && DateTime.TryParse(lastEditsString, out timestamp))
                {
                    lastAdminEdits = timestamp;
                }

                if (decodeddb.TryGetValue("ts", out db) && DateTime.TryParse((string)db, out timestamp))
                {
                    AdminTime = timestamp;
                }

                if (AdminTime != null)
                {
                    // Only edits newer than the last applied timestamp run; storing it in
                    // PlayerPrefs applies each batch once per device.
                    if (lastAdminEdits < AdminTime)
                    {
                        if (decodeddb.TryGetValue("msg", out db))
                        {
                            AdminMessage = (string)db;
                        }
                        // A reset takes priority; restore is considered only when reset is absent
                        // or false.
                        if (decodeddb.TryGetValue("reset", out db) && Convert.ToBoolean(db))
                        {
                            TLDebug.Log("Admin delete game...");
                            ClearSave();
                        }
                        else if (decodeddb.TryGetValue("restore", out db))
                        {
                            TLDebug.Log("Admin restore game...");
                            RestoreSave(db as string);
                        }

                        if (decodeddb.TryGetValue("grants", out db))
                        {
                            IDictionary<string, object> grants = db as IDictionary<string, object>;

                            List<string> grantKeys = new List<string>(grants.Keys);

                            AdminGrants = new Dictionary<string, double>();
                            for (int i = 0; i < grantKeys.Count; i++)
                            {
                                string key = grantKeys[i];
                                double val = Convert.ToDouble(grants[key]);
                                AdminGrants[key] = val;
                            }
                        }

                        PlayerPrefs.SetString("lastAdminEdits", AdminTime.Value.ToString());
                        PlayerPrefs.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Grants the items handed out by admin edits to the player's inventory.
        /// </summary>
        private void GrantAdminEdits()
        {
            TLDebug.Log("Granting admin items...");

            List<string> grantKeys = new List<string>(AdminGrants.Keys);
            for (int i = 0; i < grantKeys.Count; i++)
            {
                string key = grantKeys[i];
                InventoryManager.instance.ChangeInventory(key, AdminGrants[key], false);
            }
        }

        public void Save(bool now)
        {
            if (now)
            {
                isImportantSavePending = true;
            }
            else
            {
                isNormalSavePending = true;
            }
        }

        /// <summary>
        /// Save the game state to the backend or disk based on priority.
        /// </summary>
        private IEnumerator DoSave(bool synchronous = false)
        {
            // Also refuses to save before loading finished, so an empty state never overwrites a
            // real save.
            if (SaveState == null || IsSaving || !LoadingFinished)
            {
                yield break; // Can not save if save state hasn't been created or already in the middle of saving.
            }

            synchronous = true;
            TLDebug.Log("Saving " + (synchronous ?  "now" : "async"));

            isNormalSavePending = false;
            isImportantSavePending = false;
            IsSaving = true;

            // This is our remote timestamp, which needs to pull from the internet.
            // Otherwise cheaters could set their time backwards or whatever from the device.
            SaveState.SetTimeStamp(BackendManager.instance.GetTime());
            SaveState.SetGameVersion(BackendManager.instance.loggedIn ? BackendManager.instance.GetVersion() : SaveState.GetGameVersion());
            SaveState.SetConfigSchemaVersion("4");
            SaveState.SetScope("production");

            // Fire save start.
            if (OnSaveStateSaveStarted != null)
            {
                OnSaveStateSaveStarted(SaveState);
            }

            SaveLocalSave(synchronous);
            if (UseCloudBackend())
            {
                Dictionary<string, string> saveDictionary;
                if (synchronous)
                { 
                    saveDictionary = SaveState.ExportToDict();
                }
                else
                {
                    // Waits for the background serializer to finish before uploading its output.
                    while (!SaveStateAsyncSerializer.instance.IsLastSaveDoneSerializing())
                    {
                        yield return null;
                    }
                    saveDictionary = SaveStateAsyncSerializer.instance.LastSaveAsDict();
                }
                
                TLDebug.Log("Saving remote....");
                BackendManager.instance.SaveRemote(saveDictionary, (result) =>
                {
                    // Force a fire event   
                    if (OnSaveStateSaveFinished != null)
                    {
                        OnSaveStateSaveFinished(SaveState);
                    }

                    // IsSaving is cleared only when the backend calls back, which blocks
                    // overlapping uploads.
                    lastSaveTime = Time.time;
                    IsSaving = false;
                });
                yield break;
            } else
            {
                if (OnSaveStateSaveFinished != null) {
                    OnSaveStateSaveFinished(SaveState);
                }
                lastSaveTime = Time.time;
                IsSaving = false;
            }            
        }

        public void ClearSave(bool setOverride=true)
        {
            if (setOverride)
            {
                // Override the online save, use the disk.
                PlayerPrefs.SetInt("localOverride", 1);
            }

            // Clear all local save files
            string saveFile = LocalSaveFileLocation(true);
            // With old schemas checked, the lookup returns the newest existing file, so the loop
            // deletes each in turn. With none left it returns the current-schema path, which does
            // not exist, and the loop ends.
            while (File.Exists(saveFile))
            {
                File.Delete(saveFile);
                saveFile = LocalSaveFileLocation(true);
            }
        }

        public void RestoreSave(string extension) 
        {
            // Restore files sit beside the save as the save file name plus "." and the extension.
            string saveFile = LocalSaveFileLocation(true, "."+extension);
            if (File.Exists(saveFile))
            {
                // Move current save to back up file
                string currentFile = LocalSaveFileLocation();
                // The restored file becomes the current save; the previous current save is kept as
                // .bak.
                File.Replace(saveFile, currentFile, currentFile+".bak");

                // Override the online save, use the disk.
                PlayerPrefs.SetInt("localOverride", 1);

                // Load the local save
                LoadLocalSave(false);
                SaveState.SetGameVersion(BackendManager.instance.GetVersion());

                // Write it to disk
                SaveLocalSave(true);
            }
        }

        private bool UseCloudBackend()
        {
            return BackendManager.instance.loggedIn;
        }

        private string LocalSaveFileLocation(bool checkOlderSchemas = false, string extension = "")
        {
            // Search runs from the current schema down to 1; schema 4 checks V4, V3, V2, then V1.
            int bottom = SaveState.SchemaVersion();

            // Start with our version and go down, to account for upgrades we need to load save schemas from previous games.
            int top    = (checkOlderSchemas ? 1: bottom); 
            for (int schema = bottom; schema>=top; schema--)
            {
                string fileName = "SaveGame_V" + schema + ".data" + extension;
                string path = Application.persistentDataPath + "/" + fileName;
                
                // If we are checking for old schemas, check each possible file.
                // Always return the first path if we aren't checking for old schemas.
                if (!checkOlderSchemas || File.Exists(path))
                {
                    return path;
                }
            }
            // If no file exists, falls back to the current-schema path.
            return LocalSaveFileLocation(false, extension);
        }

        /// <summary>
        /// Loads the local save from disk, including expired saves if set
        /// </summary>
        /// <param name="checkExpiration"></param>
        private void LoadLocalSave(bool checkExpiration = true)
        {
            string saveString = string.Empty;

            string location = LocalSaveFileLocation(true);

            // OpenOrCreate leaves an empty file when none existed; an empty file yields no import
            // and the state stays as it was.
            var file = new FileStream(location, FileMode.OpenOrCreate);
            if (file.Length > 0)
            {
                saveString = ReadSaveString(file);
            }
            file.Close();

            if(saveString.Length > 0)
            {
                SaveState.ImportFromString(saveString);
            }
            
            if (checkExpiration)
            {
                DateTime? timestamp = SaveState.GetTimeStamp();
                string version = SaveState.GetGameVersion();
                // A save expires when its timestamp passes the expiration for its version, or when
                // its version string sorts above the running version. The comparison is on
                // strings, not numbers.
                if ((timestamp != null && timestamp > ConfigManager.instance.GetVersionExpiration(version)) 
                    || (version.CompareTo(BackendManager.instance.GetVersion())>0) )
                {
                    // Can't create from copy, we are loading from this.saveState
                    SaveState = SaveState.CreateEmptyCopy();

                    // Move to .expired file
                    if (File.Exists(location) && !File.Exists(location+".expired"))
                    {
                        File.Move(location, location+".expired");
                    }

                    AdminMessage = I2.Loc.LocalizationManager.GetTermTranslation("Admin/Cheat/ExpiredSaveGame");

                    AchievementManager.instance.UpdateRecord("version_cheat", 1);
                    PlayerPrefs.SetInt("version_cheat", 1);
                    AnalyticsManager.instance.TagEvent("Version Cheat", new Dictionary<string, object> { { "Version", version} });
                }
            }

            // A state with no timestamp has never been saved, so it is stamped with the running
            // version.
            if (SaveState.GetTimeStamp() == null)
            {
                SaveState.SetGameVersion(BackendManager.instance.GetVersion());
            }

        }

        /// <summary>
        /// Reads the single string written by the binary save format (stream header followed by one string record).
        /// </summary>
        private static string ReadSaveString(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);
            // Throws SerializationException when the header or record marker doesn't match. The
            // reader is not disposed, so the caller still closes the stream.
            if (reader.ReadByte() != 0)
            {
                throw new SerializationException("Unexpected save file header.");
            }
            reader.ReadBytes(16);
            if (reader.ReadByte() != 6)
            {
                throw new SerializationException("Unexpected save file record.");
            }
            reader.ReadInt32();
            return reader.ReadString();
        }

        private void SaveLocalSave(bool synchronous)
        {
            // Serialize local save state to disk.
            if (synchronous)
            {
                string contents = SaveState.ExportToString();
                var file = new FileStream(LocalSaveFileLocation(), FileMode.OpenOrCreate);
                // Written as a single serialized string, the format ReadSaveString parses.
                Serializer.BinaryFormatter.Serialize(file, contents);
                file.Close();
            }
            else
            {
                // The async serializer writes the file and keeps the dictionary that the cloud
                // upload picks up.
                SaveStateAsyncSerializer.instance.Serialize(SaveState, LocalSaveFileLocation());
            }

        }
    }

}

public static class TLDebug
{
    public static void Log(object obj)
    {
    }
    public static void LogWarning(object obj)
    {
    }
    public static void LogError(object obj)
    {
    }
    public static void LogFormat(string format, params object[] args)
    {
    }
}
