// Stand-in for Il2CppSystem, the game's IL2CPP runtime types as the loader's interop exposes them.
// Managed types here; only the members that the patches call.
namespace Il2CppSystem
{
    public class Object
    {
        public T Cast<T>() where T : Object => (T)this;
    }

    public delegate void Action();

    public delegate TResult Func<T1, T2, TResult>(T1 arg1, T2 arg2);
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>
    /// Its enumerator yields pairs readable both as Key/Value and as key/value, as the interop
    /// types are read both ways.
    /// </summary>
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
        public new System.Collections.Generic.IEnumerator<Entry> GetEnumerator()
        {
            foreach (var pair in (System.Collections.Generic.Dictionary<TKey, TValue>)this)
                yield return new Entry(pair.Key, pair.Value);
        }

        public record Entry(TKey Key, TValue Value)
        {
            public TKey key => Key;
            public TValue value => Value;
        }
    }
}
