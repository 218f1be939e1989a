/*
 * Two-level dictionary in which each outer key maps to an inner dictionary.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public MultiKeyDictionary() { }

    /// <summary>
    /// Unlike the indexer, this check never adds an outer entry.
    /// </summary>
    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> tmp;
        this.TryGetValue(key1, out tmp);
        if (tmp == null) return false;
        return tmp.ContainsKey(key2);
    }

    /// <summary>
    /// Hides the base indexer: reading an unknown key inserts and returns a new empty inner
    /// dictionary, so a read never throws but can grow the map.
    /// </summary>
    new public Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!ContainsKey(key))
            {
                Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> tmp;
            this.TryGetValue(key, out tmp);
            return tmp;
        }
    }
}
