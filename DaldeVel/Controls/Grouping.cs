/*
 * An observable list of items tagged with a group key, for grouped lists, plus display text
 * derived from that key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DaldeVel.Controls
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public string Short 
        {
            get
            {
                // Requires Key to be a non-empty string; any other key makes this throw.
                return (Key as string)[0].ToString();
            }
        }

        public string Mask { get; set; }

        public string MaskKey 
        {
            get 
            {
                return Mask + " " + (Key as string);
            }
        }

        public Grouping(K key, IEnumerable<T> items, String mask = "")
        {
            Key = key;
            Mask = mask;

            // Filling through Items raises no CollectionChanged events.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
