using System.Collections.Generic;

namespace IdleEngine.Models
{
    /// <summary>
    /// Rows of key/value pairs kept in the order they were added (duplicates allowed), read by
    /// index; the config's threshold tables scan it for the row that applies to a key.
    /// </summary>
    public class Table<K, V> : List<KeyValuePair<K, V>>
    {
    }
}
