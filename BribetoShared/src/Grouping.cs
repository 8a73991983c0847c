/*
 * Pairs a key with an observable collection, filled once through Items so that adding the initial
 * items raises no per-item change events.
 */
using System.Collections.Generic;

namespace Bribeto.Shared
{
    public class Grouping<K, T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
