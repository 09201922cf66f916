using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace IdleEngine.Models
{
    /// <summary>
    /// The player's saved game: values by key in named buckets ("general", "teammate_data", ...),
    /// with the save's time stamp and versions. It travels as one string (the local file) or as
    /// one string per bucket (the server's user data).
    /// </summary>
    public interface ISaveState
    {
        /// <summary>
        /// The value under key converted to T (lists and dictionaries element by element), or
        /// defaultValue when there is none.
        /// </summary>
        T ValueOrDefault<T>(string key, T defaultValue = default(T), string bucket = "general");

        T ValueOrDefault<T>(string key, object defaultValue, string bucket = "general");

        /// <summary>
        /// Stores a copy of value as it is now (primitives, strings, lists, dictionaries); null
        /// removes the key.
        /// </summary>
        void SetValue(string key, object value, string bucket = "general");

        DateTime? GetTimeStamp();

        void SetTimeStamp(DateTime timeStamp);

        string GetGameVersion();

        void SetGameVersion(string version);

        void SetConfigSchemaVersion(string version);

        void SetScope(string scope);

        /// <summary>
        /// The version of the save file layout; files of older layouts can still be read.
        /// </summary>
        int SchemaVersion();

        ISaveState CreateEmptyCopy();

        Dictionary<string, string> ExportToDict();

        void ImportFromDict(Dictionary<string, UserDataRecord> dict);

        string ExportToString();

        void ImportFromString(string saveString);
    }
}
