/*
 * Turns inspector lists of object prefabs, view prefabs, items and blueprints into string-keyed
 * dictionaries, then hands entries out or instantiates them under a parent. Init must run before
 * any getter, because the dictionaries stay null until it builds them. Entries that are null or
 * have an empty key are skipped, and on a duplicate key the later list entry wins. A lookup miss
 * logs a warning and returns null. The generic instantiate methods add a root component check on
 * top of the plain ones.
 */
using alrilix.economy;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace alrilix.core
{
    public class WorldCMS : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> objectPrefabs = new List<GameObject>();
        [SerializeField]
        private List<GameObject> viewPrefabs = new List<GameObject>();
        [SerializeField]
        private List<Item> items = new List<Item>();
        [SerializeField]
        private List<WorldObjectBlueprint> blueprints = new List<WorldObjectBlueprint>();
        public static WorldCMS Instance { get; private set; }
        /// <summary>
        /// View prefabs keyed by View.Key; prefabObject below holds the WorldObject prefabs, keyed
        /// by GetKey.
        /// </summary>
        private Dictionary<string, GameObject> prefabLookup;
        private Dictionary<string, GameObject> prefabObject;
        private Dictionary<string, Item> Items;
        private Dictionary<string, WorldObjectBlueprint> blueprintLookup;
        public void Init()
        {
            // A second WorldCMS calling Init destroys its own GameObject and returns before
            // building anything, so the first instance and its dictionaries stay in use.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            BuildObjects();
            BuildLookup();
            BuildItems();
            BuildBlueprints();
        }

        void BuildObjects()
        {
            prefabObject = new Dictionary<string, GameObject>();
            // Prefabs lacking a WorldObject component or a key are dropped silently; assigning by
            // index lets a later prefab with the same key replace an earlier one.
            foreach (var prefab in objectPrefabs)
            {
                if (prefab == null) continue;

                var obj = prefab.GetComponent<WorldObject>();
                if (obj != null && !string.IsNullOrEmpty(obj.GetKey()))
                {
                    prefabObject[obj.GetKey()] = prefab;
                }
            }
        }
        void BuildLookup()
        {
            prefabLookup = new Dictionary<string, GameObject>();
            foreach (var prefab in viewPrefabs)
            {
                if (prefab == null) continue;

                var view = prefab.GetComponent<View>();
                if (view != null && !string.IsNullOrEmpty(view.Key))
                {
                    prefabLookup[view.Key] = prefab;
                }
            }
        }

        void BuildItems()
        {
            // Grouping by key and taking Last gives the same last-wins rule as the loop builders;
            // with two items keyed "a", the later one in the list is stored. A plain ToDictionary
            // would throw on that duplicate instead.
            Items = items.Where(i => i != null && !string.IsNullOrEmpty(i.Key)).GroupBy(i => i.Key).ToDictionary(g => g.Key, g => g.Last());
        }
        void BuildBlueprints()
        {
            blueprintLookup = new Dictionary<string, WorldObjectBlueprint>();
            foreach (var blueprint in blueprints)
            {
                if (blueprint == null || string.IsNullOrEmpty(blueprint.Key))
                    continue;

                blueprintLookup[blueprint.Key] = blueprint;
            }
        }
        /// <summary>
        /// Dictionary.TryGetValue throws on a null key, so callers must pass a non-null key; an
        /// unknown key only logs and yields null.
        /// </summary>
        public WorldObjectBlueprint GetBlueprint(string key)
        {
            if (blueprintLookup.TryGetValue(key, out var blueprint))
            {
                return blueprint;
            }

            Debug.LogWarning($"[WorldCMS] No blueprint found for key: {key}");
            return null;
        }
        public GameObject GetViewPrefab(string key)
        {
            if (prefabLookup.TryGetValue(key, out var prefab))
            {
                return prefab;
            }

            Debug.LogWarning($"[WorldCMS] No prefab found for key: {key}");
            return null;
        }

        public GameObject GetObjectPrefab(string key)
        {
            if (prefabObject.TryGetValue(key, out var prefab))
            {
                return prefab;
            }

            Debug.LogWarning($"[WorldCMS] No object prefab found for key: {key}");
            return null;
        }
        public Item GetItem(string key)
        {

            if (Items.TryGetValue(key, out var item))
            {
                return item;
            }

            Debug.LogWarning($"[WorldCMS] No item found for key: {key}");
            return null;
        }

        /// <summary>
        /// On a missing key, GetObjectPrefab has already logged, so one miss produces two warnings
        /// before null is returned.
        /// </summary>
        public GameObject InstantiateObject(Transform parent, string key)
        {
            var prefab = GetObjectPrefab(key);
            if (prefab == null)
            {
                Debug.LogWarning($"[WorldCMS] Cannot instantiate object: key '{key}' not found.");
                return null;
            }

            return Instantiate(prefab, parent);
        }
        public GameObject InstantiateView(Transform parent, string key)
        {
            var prefab = GetViewPrefab(key);
            if (prefab == null)
            {
                Debug.LogWarning($"[WorldCMS] Cannot instantiate view: key '{key}' not found.");
                return null;
            }

            return Instantiate(prefab, parent);
        }

        /// <summary>
        /// GetComponent checks only the instantiated root. When T is absent there, the new
        /// GameObject is not destroyed: it stays under parent while the caller receives null.
        /// </summary>
        public T InstantiateObject<T>(Transform parent, string key) where T : WorldObject
        {
            var instance = InstantiateObject(parent, key);

            if (instance == null)
            {
                Debug.LogWarning($"[WorldCMS] Instantiation failed for key '{key}'.");
                return null;
            }

            var component = instance.GetComponent<T>();
            if (component == null)
            {
                Debug.LogWarning($"[WorldCMS] Instantiated object for key '{key}' does not contain component of type {typeof(T).Name}.");
                return null;
            }

            return component;
        }
        public T InstantiateView<T>(Transform parent, string key) where T : View
        {
            var instance = InstantiateView(parent, key);

            if (instance == null)
            {
                Debug.LogWarning($"[WorldCMS] Instantiation failed for key '{key}'.");
                return null;
            }

            var component = instance.GetComponent<T>();
            if (component == null)
            {
                Debug.LogWarning($"[WorldCMS] Instantiated object for key '{key}' does not contain component of type {typeof(T).Name}.");
                return null;
            }

            return component;
        }
    }
}
