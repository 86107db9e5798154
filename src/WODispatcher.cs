/*
 * Creates and removes world objects from prefabs looked up by key, with decorators that can wrap
 * the base dispatcher. WODispatcherManager keeps a list of decorator factories and builds a fresh
 * chain on every read of provider. Each factory wraps the chain so far, so the most recently added
 * decorator is outermost. Decorators forward Create and Remove to their inner dispatcher unless
 * they override them.
 */
using Mirror;
using alrilix.core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace alrilix.core
{
    public class WODispatcher
    {
        public virtual T Create<T>(int id, WorldObjectData objectData) where T : IWorldSerializable
        {
            GameObject prefab = WorldCMS.Instance.GetObjectPrefab(objectData.Key);
            // The id is written into the data before Init, so the object receives it. GetComponent
            // must find T on the prefab's root object.
            objectData.id = id;
            GameObject instance = Object.Instantiate(prefab);
            T worldObject = instance.GetComponent<T>();
            worldObject.Init(objectData);
            return worldObject;
        }

        /// <summary>
        /// This method is empty. WODispatcherDecorator does not override it, so calling it on any
        /// chain runs this empty body and never reaches the inner dispatcher.
        /// </summary>
        public virtual void StateChange(int id, WorldObjectData objectData)
        {

        }

        public virtual void Remove(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }
    }

    public abstract class WODispatcherDecorator : WODispatcher
    {
        protected readonly WODispatcher _innerDispatcher;
        public WODispatcherDecorator(WODispatcher innerDispatcher) => _innerDispatcher = innerDispatcher;

        public override T Create<T>(int id, WorldObjectData objectData) => _innerDispatcher.Create<T>(id, objectData);
        public override void Remove(GameObject gameObject) => _innerDispatcher.Remove(gameObject);
    }

    public class ServerWODispatcherDecorator : WODispatcherDecorator
    {
        public ServerWODispatcherDecorator(WODispatcher inner) : base(inner) { }

        /// <summary>
        /// This override never calls the inner dispatcher; it instantiates and spawns on its own.
        /// Any decorators inside it in the chain are skipped for creation and removal.
        /// </summary>
        public override T Create<T>(int id, WorldObjectData objectData)
        {
            GameObject go = Object.Instantiate(WorldCMS.Instance.GetObjectPrefab(objectData.Key));
            // The object is spawned on the network before its id is assigned and Init runs.
            NetworkServer.Spawn(go);
            T worldObject = go.GetComponent<T>();
            objectData.id = id;
            worldObject.Init(objectData);
            return worldObject;
        }
        public override void Remove(GameObject gameObject)
        {
            NetworkServer.Destroy(gameObject);
        }
    }

    public class LoggingWODispatcher : WODispatcherDecorator
    {
        public LoggingWODispatcher(WODispatcher inner) : base(inner) { }

        public override T Create<T>(int id, WorldObjectData objectData)
        {
            Debug.Log($"[WODispatcher] Создаём объект: id={id}, key={objectData.Key}");
            // Logs before and after delegating; the second message is written only when T is a
            // MonoBehaviour.
            var obj = base.Create<T>(id, objectData);
            if (obj is MonoBehaviour mono) Debug.Log($"[WODispatcher] Объект создан: {mono.name}");
            return obj;
        }
        public override void Remove(GameObject gameObject)
        {
            Debug.Log($"[WODispatcher] Удаляем объект: {gameObject.name}");
            base.Remove(gameObject);
        }
    }

    public class WODispatcherManager
    {
        /// <summary>
        /// Every read builds new decorator instances, so keep the returned dispatcher if one chain
        /// should be reused.
        /// </summary>
        public WODispatcher provider => BuildChain();

        private readonly WODispatcher _baseDispatcher;
        private readonly System.Collections.Generic.List<System.Func<WODispatcher, WODispatcher>> _decorators;

        public WODispatcherManager()
        {
            _baseDispatcher = new WODispatcher();

            _decorators = new List<System.Func<WODispatcher, WODispatcher>>();
        }

        public void AddDecorator<T>() where T : WODispatcherDecorator
        {
            // Each factory is invoked on the base dispatcher to learn its decorator type, creating
            // a throwaway instance. Adding a type that is already present only logs a warning.
            if (_decorators.Any(factory => factory(_baseDispatcher).GetType() == typeof(T)))
            {
                Debug.LogWarning($"Декоратор {typeof(T).Name} уже добавлен.");
                return;
            }

            // Activator looks for a public constructor taking one WODispatcher, so every decorator
            // type needs one.
            _decorators.Add(inner => (WODispatcher)System.Activator.CreateInstance(typeof(T), inner));
        }

        public void RemoveDecorator<T>() where T : WODispatcherDecorator
        {
            for (int i = 0; i < _decorators.Count; i++)
            {
                if (_decorators[i](_baseDispatcher).GetType() == typeof(T))
                {
                    _decorators.RemoveAt(i);
                    return;
                }
            }
        }

        private WODispatcher BuildChain()
        {
            WODispatcher current = _baseDispatcher;
            foreach (var factory in _decorators)
            {
                // If Logging and then Server are added, the chain is Server(Logging(base)).
                // provider returns the Server decorator, whose Create and Remove never reach
                // Logging.
                current = factory(current);
            }
            return current;
        }
    }
}
