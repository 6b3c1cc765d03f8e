// Stand-in for the UnityScript language runtime: UnityScript.Lang.Array and UnityRuntimeServices (for-in loops).
using System;
using System.Collections;

namespace UnityScript.Lang
{
    // A growable list of objects; the indexer gives back exactly what was stored.
    public class Array : ArrayList
    {
        public Array() { }
        public Array(IEnumerable items) { foreach (object item in items) Add(item); }

        public int length { get { return Count; } }

        public void Push(object item) { Add(item); }

        // A typed System.Array (e.g. Item[] for typeof(Item)).
        public System.Array ToBuiltin(Type type) { return ToArray(type); }

        public static implicit operator Array(System.Array items) { return items == null ? null : new Array(items); }
    }

    public static class UnityRuntimeServices
    {
        // For-in over any enumerable (lists by index, so removing items while looping does not throw; a Transform gives its children).
        public static IEnumerator GetEnumerator(object obj)
        {
            if (obj is IList list) return new ListEnumerator(list);
            return ((IEnumerable)obj).GetEnumerator();
        }

        // A loop variable that was assigned a new value is written back into the list; anything else is left alone.
        public static void Update(IEnumerator enumerator, object newValue)
        {
            if (enumerator is ListEnumerator e) e.Update(newValue);
        }

        private class ListEnumerator : IEnumerator
        {
            private readonly IList list;
            private int index = -1;
            private object current;

            public ListEnumerator(IList list) { this.list = list; }

            public object Current { get { return current; } }

            public bool MoveNext()
            {
                if (++index >= list.Count) return false;
                current = list[index];
                return true;
            }

            public void Reset() { index = -1; current = null; }

            public void Update(object newValue)
            {
                if (Equals(newValue, current) || list.IsReadOnly || index >= list.Count) return;
                list[index] = newValue;
                current = newValue;
            }
        }
    }
}
