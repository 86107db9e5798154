/*
 * Serializable holder for a view key, with an empty constructor and one taking a key.
 */
using UnityEngine;

namespace alrilix.core
{
    [System.Serializable]
    public class ViewPrefabEntry
    {
        public string key;

        public ViewPrefabEntry() { }

        public ViewPrefabEntry(string key)
        {
            this.key = key;
        }
    }
}
