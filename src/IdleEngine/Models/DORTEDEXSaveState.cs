/*
 * Keeps game values as JSON-style trees grouped into named buckets and converts them to and from
 * two serialized forms. SetValue normalises input through ToTree before storing it, and
 * ValueOrDefault turns a stored tree back into the requested type through FromTree. Both exports
 * build a fresh meta record from the time stamp, versions, scope and current bucket names. Both
 * imports parse their input and hand meta and buckets to Load, which replaces the whole state in
 * one locked step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace IdleEngine.Models
{
    /// <summary>
    /// The game's save state. Values are kept as JSON trees (JsonObject, JsonArray, long, double,
    /// bool, string) in buckets, plus a "meta" record with the time stamp, versions, scope and the
    /// bucket names. The string form is {"meta": {...}, "buckets": {name: {...}}}; the dict form
    /// has "meta" and one entry per bucket, each a JSON string.
    /// </summary>
    public class DORTEDEXSaveState : ISaveState
    {
        /// <summary>
        /// Written into meta on every export and returned by SchemaVersion. Load does not read it
        /// back, so an imported state still reports this value.
        /// </summary>
        private const int kSchemaVersion = 4;
        private const string kMeta = "meta";
        private const string kBuckets = "buckets";
        private const string kTimeStamp = "timestamp";
        private const string kGameVersion = "game_version";
        private const string kConfigSchemaVersion = "config_schema_version";
        private const string kScope = "scope";
        private const string kSchema = "schema_version";

        /// <summary>
        /// Maps each bucket name to its key/value tree. Load swaps in a new dictionary rather than
        /// clearing this one.
        /// </summary>
        private Dictionary<string, JsonObject> _buckets = new Dictionary<string, JsonObject>();
        /// <summary>
        /// Null until it is set, or until a load finds a readable stamp. It is held in UTC and
        /// exported as an "O" round-trip string.
        /// </summary>
        private DateTime? _timeStamp;
        private string _gameVersion = string.Empty;
        private string _configSchemaVersion = string.Empty;
        private string _scope = string.Empty;

        // Saves may be exported on a worker thread while the game keeps setting values.
        private readonly object _lock = new object();

        /// <summary>
        /// Returns defaultValue unchanged when the bucket or key is missing or the stored value is
        /// null. Otherwise FromTree converts the value and can throw. Example: an int saved as long
        /// 5 reads back as int 5.
        /// </summary>
        public T ValueOrDefault<T>(string key, T defaultValue = default(T), string bucket = "general")
        {
            object value;
            if (!TryGetValue(key, bucket, out value))
            {
                return defaultValue;
            }
            return (T)FromTree(value, typeof(T));
        }

        /// <summary>
        /// Unlike the overload above, the default also goes through FromTree, so a default of
        /// another shape, such as a long or a list of objects, comes back as T.
        /// </summary>
        public T ValueOrDefault<T>(string key, object defaultValue, string bucket = "general")
        {
            object value;
            if (!TryGetValue(key, bucket, out value))
            {
                return (T)FromTree(defaultValue, typeof(T));
            }
            return (T)FromTree(value, typeof(T));
        }

        private bool TryGetValue(string key, string bucket, out object value)
        {
            lock (_lock)
            {
                JsonObject values;
                value = null;
                // A stored null counts as missing. Trees loaded from JSON can still hold nulls
                // that SetValue would never write.
                return _buckets.TryGetValue(bucket, out values) && values.TryGetValue(key, out value) && value != null;
            }
        }

        public void SetValue(string key, object value, string bucket = "general")
        {
            // Conversion happens before the lock is taken, since it only reads the caller's value
            // and builds a new tree.
            object tree = ToTree(value);
            lock (_lock)
            {
                JsonObject values;
                if (!_buckets.TryGetValue(bucket, out values))
                {
                    values = new JsonObject();
                    _buckets[bucket] = values;
                }
                // A null value deletes the key, so a later read gives the default. The bucket is
                // still created and is then listed in meta.
                if (tree == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = tree;
                }
            }
        }

        public DateTime? GetTimeStamp()
        {
            return _timeStamp;
        }

        public void SetTimeStamp(DateTime timeStamp)
        {
            // ToUniversalTime treats a DateTime of unspecified kind as local time.
            _timeStamp = timeStamp.ToUniversalTime();
        }

        /// <summary>
        /// Empty until a version is set, never null.
        /// </summary>
        public string GetGameVersion()
        {
            return _gameVersion;
        }

        public void SetGameVersion(string version)
        {
            _gameVersion = version ?? string.Empty;
        }

        public void SetConfigSchemaVersion(string version)
        {
            _configSchemaVersion = version ?? string.Empty;
        }

        public void SetScope(string scope)
        {
            _scope = scope ?? string.Empty;
        }

        public int SchemaVersion()
        {
            return kSchemaVersion;
        }

        public ISaveState CreateEmptyCopy()
        {
            // The new instance starts with no buckets, no stamp and empty versions. Nothing is
            // carried over.
            return new DORTEDEXSaveState();
        }

        public Dictionary<string, string> ExportToDict()
        {
            lock (_lock)
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Each bucket becomes its own record keyed by its name. Those are the names
                // ImportFromDict looks up through the meta's bucket list.
                dict[kMeta] = PlayFabSimpleJson.SerializeObject(Meta());
                foreach (KeyValuePair<string, JsonObject> bucket in _buckets)
                {
                    dict[bucket.Key] = PlayFabSimpleJson.SerializeObject(bucket.Value);
                }
                return dict;
            }
        }

        /// <summary>
        /// Reads the server's user data: the "meta" record and the buckets it names; other
        /// records are not part of the save. Without a meta record the state stays empty.
        /// </summary>
        public void ImportFromDict(Dictionary<string, UserDataRecord> dict)
        {
            UserDataRecord metaRecord;
            if (dict == null || !dict.TryGetValue(kMeta, out metaRecord))
            {
                return;
            }
            // Parse yields null for empty or unreadable JSON and for JSON that is not an object.
            // In that case the current state is kept.
            JsonObject meta = Parse(metaRecord.Value);
            if (meta == null)
            {
                return;
            }
            JsonObject buckets = new JsonObject();
            object names;
            // A listed name is skipped unless it is a string with a record that parses to an
            // object. Because Load replaces everything, a skipped bucket's old values are gone
            // afterwards.
            if (meta.TryGetValue(kBuckets, out names) && names is IList)
            {
                foreach (object name in (IList)names)
                {
                    UserDataRecord record;
                    JsonObject values;
                    if (name is string && dict.TryGetValue((string)name, out record) && (values = Parse(record.Value)) != null)
                    {
                        buckets[(string)name] = values;
                    }
                }
            }
            // This runs even when no bucket was found, and then leaves the state with no buckets.
            Load(meta, buckets);
        }

        public string ExportToString()
        {
            lock (_lock)
            {
                // Serializing inside the lock keeps concurrent SetValue calls from changing the
                // bucket trees mid-write.
                JsonObject buckets = new JsonObject();
                foreach (KeyValuePair<string, JsonObject> bucket in _buckets)
                {
                    buckets[bucket.Key] = bucket.Value;
                }
                JsonObject root = new JsonObject();
                root[kMeta] = Meta();
                root[kBuckets] = buckets;
                return PlayFabSimpleJson.SerializeObject(root);
            }
        }

        /// <summary>
        /// Replaces the contents with a saved string; one that can't be read leaves the state as it
        /// was.
        /// </summary>
        public void ImportFromString(string saveString)
        {
            JsonObject root = Parse(saveString);
            if (root == null)
            {
                return;
            }
            // A root without these keys, or with non-object entries, passes null. That still
            // replaces the state, giving no buckets, no stamp and empty strings.
            Load(root.ContainsKey(kMeta) ? root[kMeta] as JsonObject : null, root.ContainsKey(kBuckets) ? root[kBuckets] as JsonObject : null);
        }

        private JsonObject Meta()
        {
            JsonArray names = new JsonArray();
            names.AddRange(_buckets.Keys);
            JsonObject meta = new JsonObject();
            // A missing stamp is written as JSON null. On load this reads as an empty string,
            // fails to parse and stays null.
            meta[kTimeStamp] = _timeStamp.HasValue ? _timeStamp.Value.ToString("O", CultureInfo.InvariantCulture) : null;
            meta[kGameVersion] = _gameVersion;
            meta[kConfigSchemaVersion] = _configSchemaVersion;
            meta[kScope] = _scope;
            // The cast to long matches the integer form that ToTree uses.
            meta[kSchema] = (long)kSchemaVersion;
            meta[kBuckets] = names;
            return meta;
        }

        private void Load(JsonObject meta, JsonObject buckets)
        {
            lock (_lock)
            {
                _buckets = new Dictionary<string, JsonObject>();
                if (buckets != null)
                {
                    foreach (KeyValuePair<string, object> bucket in buckets)
                    {
                        // Entries are normalised again and any entry that is not an object is
                        // dropped, so every bucket holds a JsonObject.
                        JsonObject values = ToTree(bucket.Value) as JsonObject;
                        if (values != null)
                        {
                            _buckets[bucket.Key] = values;
                        }
                    }
                }
                // With no meta at all, every meta field loads as an empty string and the stamp as
                // null.
                meta = meta ?? new JsonObject();
                DateTime timeStamp;
                // RoundtripKind keeps the kind or offset carried by an "O" string, and the result
                // is then moved to UTC.
                _timeStamp = DateTime.TryParse(MetaString(meta, kTimeStamp), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out timeStamp)
                    ? timeStamp.ToUniversalTime() : (DateTime?)null;
                _gameVersion = MetaString(meta, kGameVersion);
                _configSchemaVersion = MetaString(meta, kConfigSchemaVersion);
                _scope = MetaString(meta, kScope);
            }
        }

        private static string MetaString(JsonObject meta, string key)
        {
            object value;
            // Numbers and bools become invariant-culture text. A missing or null entry gives an
            // empty string, never null.
            return meta.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
        }

        private static JsonObject Parse(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                // The library's result is normalised through ToTree, so later code sees only
                // JsonObject, JsonArray, long, double, bool and string.
                return ToTree(PlayFabSimpleJson.DeserializeObject(json)) as JsonObject;
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, and callers treat the null as "nothing to
                // load".
                UnityEngine.Debug.LogError("Save state could not be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A detached JSON-style copy of value: dictionaries become JsonObject, other collections
        /// JsonArray, integers long, other numbers double, dates their round-trip string.
        /// </summary>
        private static object ToTree(object value)
        {
            // A null passes through, and SetValue then removes the key.
            if (value == null || value is string || value is bool)
            {
                return value;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("O", CultureInfo.InvariantCulture);
            }
            // An enum is stored as its numeric value. FromTree accepts either that number or the
            // enum's name.
            if (value is Enum)
            {
                return Convert.ToInt64(value);
            }
            // This must come before the IEnumerable check because dictionaries are enumerable too.
            // Keys become invariant strings, so the int key 3 is stored as "3".
            if (value is IDictionary)
            {
                JsonObject obj = new JsonObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToTree(entry.Value);
                }
                return obj;
            }
            // Strings were already returned above, so they are never split into characters here.
            if (value is IEnumerable)
            {
                JsonArray array = new JsonArray();
                foreach (object item in (IEnumerable)value)
                {
                    array.Add(ToTree(item));
                }
                return array;
            }
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // A UInt64 above long.MaxValue makes Convert.ToInt64 throw OverflowException.
                    return Convert.ToInt64(value);
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Decimals are narrowed to double.
                    return Convert.ToDouble(value);
                case TypeCode.Char:
                    return value.ToString();
            }
            // Any other object is stored as its ToString text and reads back only as a string.
            return value.ToString();
        }

        /// <summary>
        /// Converts a stored tree value to type, building typed lists and dictionaries element by
        /// element; a value already of that type (e.g. a JsonObject asked for as a dictionary of
        /// objects) is given as it is.
        /// </summary>
        private static object FromTree(object value, Type type)
        {
            if (value == null)
            {
                // For a value type the result is its default, for example 0 for int. For a
                // reference type it is null.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                // For a nullable type the underlying type is converted, so a stored 5 asked for as
                // int? becomes a boxed int 5.
                return FromTree(value, nullable);
            }
            if (type.IsInstanceOfType(value))
            {
                // The stored object itself is returned, so changing a returned JsonObject or
                // JsonArray changes the saved state.
                return value;
            }
            if (type.IsEnum)
            {
                // A name such as "Level" goes through Enum.Parse, which throws if the name is
                // unknown. A number such as 2 maps to the member with that value.
                return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, Convert.ToInt64(value));
            }
            if (type == typeof(DateTime) && value is string)
            {
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (typeof(IConvertible).IsAssignableFrom(type) && value is IConvertible)
            {
                // Example: long 5 asked for as int gives 5, and double 2.5 gives 2 because Convert
                // rounds half to even. A non-numeric string asked for as a number throws
                // FormatException.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            Type[] args = type.IsGenericType ? type.GetGenericArguments() : null;
            if (value is IDictionary && args != null && args.Length == 2)
            {
                // An interface type such as IDictionary<string, int> cannot be instantiated, so a
                // Dictionary with the same type arguments is built in its place.
                IDictionary result = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    // Tree keys are strings, so each key is converted too. "3" becomes the int 3
                    // for a Dictionary<int, T>.
                    result[FromTree(entry.Key, args[0])] = FromTree(entry.Value, args[1]);
                }
                return result;
            }
            if (value is IEnumerable && !(value is IDictionary))
            {
                // The element type comes from the array, or from the single generic argument, or
                // else is object.
                Type element = type.IsArray ? type.GetElementType() : (args != null && args.Length == 1 ? args[0] : typeof(object));
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (object item in (IEnumerable)value)
                {
                    list.Add(FromTree(item, element));
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
                // A List<T>, or one of its interfaces such as IList<T>, is returned directly.
                if (type.IsInstanceOfType(list))
                {
                    return list;
                }
                // Any other collection type must have a parameterless constructor and implement
                // the non-generic IList, or this line throws.
                IList typed = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    typed.Add(item);
                }
                return typed;
            }
            // Anything else, such as a number asked for as a class, ends here.
            throw new InvalidCastException(string.Format("Saved value of type {0} can't be read as {1}", value.GetType().Name, type.Name));
        }
    }
}
