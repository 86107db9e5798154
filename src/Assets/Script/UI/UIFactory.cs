/*
 * Scene singleton that instantiates UI prefabs by string key and places them under one of four
 * named canvases. Init must run before any Create call: it publishes Instance and builds two
 * lookups, one from each prefab's UIView.Key to the prefab and one from the names root, header,
 * footer and world to canvas objects. The CreateUIView overloads parent the view under a named
 * place, leave it unparented, or put it on the world canvas with a UIFollowWorld tracker; the
 * generic versions add a GetComponent<T>. The button helpers wire click callbacks and destroy the
 * button when a visitable's leave event or a supplied close event fires.
 */
using System;
using System.Collections.Generic;
using KinematicCharacterController.Examples;
using alrilix.core;
using alrilix.economy;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace alrilix.ui
{
    public class UIFactory : MonoBehaviour
    {
        [Header("UI Prefabs")] [SerializeField] private List<GameObject> uiPrefabs = new List<GameObject>();

        [SerializeField] private GameObject worldCanvas;
        [SerializeField] private GameObject headerCanvas;
        [SerializeField] private GameObject footerCanvas;
        [SerializeField] private GameObject root;
        private Dictionary<string, GameObject> uiLookup;
        private Dictionary<string, GameObject> uiCanvasPlaces;
        private UIHeader header;
        public static UIFactory Instance { get; private set; }

        public void Init()
        {
            // A second Init replaces Instance with a warning rather than refusing, so the latest
            // caller wins.
            if (Instance != null)
            {
                Debug.LogWarning("[UIFactory] Re-initializing instance.");
            }

            Instance = this;
            BuildLookup();
        }

        public void InitHeader()
        {
            header = new UIHeader();
        }

        private void BuildLookup()
        {
            uiLookup = new Dictionary<string, GameObject>();

            foreach (var prefab in uiPrefabs)
            {
                var view = prefab.GetComponent<UIView>();
                // Prefabs without a UIView or with an empty Key are skipped and can never be
                // created by key.
                if (view != null && !string.IsNullOrEmpty(view.Key))
                {
                    // Duplicate keys overwrite, so the later prefab in the list wins.
                    uiLookup[view.Key] = prefab;
                }
            }

            // Place names are fixed; a name outside these four makes the uiCanvasPlaces indexer
            // throw KeyNotFoundException in CreateUIView and CreateUIButton.
            uiCanvasPlaces = new Dictionary<string, GameObject>()
            {
                { "root", root },
                { "header", headerCanvas },
                { "footer", footerCanvas },
                { "world", worldCanvas },
            };
        }

        /// <summary>
        /// Создаёт UI во внутреннюю структуру интерфейса качестве дочернего элемента.
        /// </summary>
        public GameObject CreateUIView(string key, string place)
        {
            // An unknown key logs a warning and returns null here and in every overload built on
            // this lookup, so callers must check for null.
            if (!uiLookup.TryGetValue(key, out var prefab))
            {
                Debug.LogWarning($"[UIFactory] UI prefab not found for key: {key}");
                return null;
            }

            var ui = Instantiate(prefab, uiCanvasPlaces[place].transform);
            return ui;
        }
        /// <summary>
        /// Создаёт UI без родительского элемента.
        /// </summary>
        public GameObject CreateUIView(string key)
        {
            if (!uiLookup.TryGetValue(key, out var prefab))
            {
                Debug.LogWarning($"[UIFactory] UI prefab not found for key: {key}");
                return null;
            }

            // Spawned at scene root; CreateUIButton(key, place, onClick) reparents it afterwards.
            var ui = Instantiate(prefab);
            return ui;
        }

        public GameObject
            CreateUIView(string key, Transform worldTarget, ColliderUtils.ExtremePointType extremePoint = ColliderUtils.ExtremePointType.Center)
        {
            if (!uiLookup.TryGetValue(key, out var prefab))
            {
                Debug.LogWarning($"[UIFactory] UI prefab not found for key: {key}");
                return null;
            }

            // Always placed on the world canvas; when worldTarget is null no follower is attached
            // and the view stays where the prefab puts it.
            var instance = Instantiate(prefab, worldCanvas.transform);

            if (worldTarget != null)
            {
                // Reuses a UIFollowWorld already on the prefab, otherwise adds one, then points it
                // at the target with the chosen collider extreme point as its offset.
                var follower = instance.GetComponent<UIFollowWorld>();
                if (follower == null)
                    follower = instance.AddComponent<UIFollowWorld>();
                follower.Init(worldTarget, extremePoint);
            }

            return instance;
        }

        /// <summary>
        /// Returns null both for an unknown key and when the instance lacks a T; in the second case
        /// the GameObject still exists in the scene.
        /// </summary>
        public T CreateUIView<T>(string key) where T : UIView
        {
            var instance = CreateUIView(key);
            return instance != null ? instance.GetComponent<T>() : null;
        }
        
        public T CreateUIView<T>(string key, Transform target, ColliderUtils.ExtremePointType extremePoint = ColliderUtils.ExtremePointType.Center) where T : UIView
        {
            var instance = CreateUIView(key, target, extremePoint);
            return instance != null ? instance.GetComponent<T>() : null;
        }
        public T CreateUIView<T>(string key,string place) where T : UIView
        {
            var instance = CreateUIView(key,place);
            return instance != null ? instance.GetComponent<T>() : null;
        }

        public GameObject CreateUIButtonOfVisitable(string key, Action onClickCallback, IHandVisitable visitable,
            Transform worldTarget = null)
        {
            // Passing worldTarget, even null, selects the world-canvas overload.
            var go = CreateUIView(key, worldTarget);
            if (go == null)
            {
                return null;
            }

            var button = go.GetComponent<Button>();
            if (button && onClickCallback != null)
            {
                // Clicking runs the callback, then detaches from OnLeave and destroys the view, so
                // the button works once.
                button.onClick.AddListener(delegate()
                {
                    onClickCallback?.Invoke();
                    visitable.OnLeave -= Handler;
                    button.onClick.RemoveAllListeners();
                    Destroy(go);
                });
            }

            visitable.OnLeave += Handler;

            return go;

            // Leaving the visitable tears down the view without calling the click callback;
            // Handler removes itself, so it runs at most once.
            void Handler(ExamplePlayer context, object target)
            {
                visitable.OnLeave -= Handler;
                button.onClick.RemoveAllListeners();
                Destroy(go);
            }
        }
        public GameObject CreateUIButton(string key, Action onClick, UnityEvent onClose,
            Transform worldTarget = null)
        {
            var go = CreateUIView(key, worldTarget);
            if (go == null)
            {
                return null;
            }

            var button = go.GetComponent<Button>();
            if (button && onClick != null)
            {
                // Clicking does not destroy this button; only invoking onClose removes it.
                button.onClick.AddListener(delegate()
                {
                    onClick?.Invoke();
                });
            }

            onClose.AddListener(CloseHandler);

            return go;

            // CloseHandler unsubscribes itself before destroying, so later onClose invocations do
            // not touch the destroyed view.
            void CloseHandler()
            {
                onClose.RemoveListener(CloseHandler);
                button.onClick.RemoveAllListeners();
                Destroy(go);
            }
        }

        public GameObject CreateUIButton(string key, string place,Action onClick)
        {
            var go = CreateUIView(key);
            if (go == null)
            {
                return null;
            }
            // worldPositionStays false keeps the prefab's local position, rotation and scale
            // relative to the new canvas parent.
            go.transform.SetParent(uiCanvasPlaces[place].transform, false);

            var button = go.GetComponent<Button>();
            if (button && onClick != null)
            {
                button.onClick.AddListener(delegate { onClick?.Invoke(); });
            }

            return go;
        }
    }
}
