/*
 * Networked world entity with a Mirror-synced id and iteration, plus a key that ties it to
 * WorldCMS prefabs. Init applies a WorldObjectData snapshot: position, rotation and view for an
 * existing object, or destruction for a destroyed one. Changes come in through CallStateChanged,
 * either from notification components wired in InitNotifications or from Terminate. They update
 * iteration and view, then are re-raised through OnStateChanged for listeners such as WorldSaver.
 * SetView keeps one child View and swaps it through WorldCMS when the requested view key differs.
 */
using System;
using Mirror;
using UnityEngine;

namespace alrilix.core
{
    [CMSCategoryAttribute("Object")] 
    public class WorldObject : NetworkBehaviour, IWorldSerializable
    {
        [SyncVar]
        [SerializeField] 
        protected int id;
        [SerializeField] private string key;

        [SyncVar(hook = nameof(OnIterationChanged))]
        protected int iteration;
        private View currentView;

        public event Action<int, WorldObjectData> OnStateChanged;
        /// <summary>
        /// Raises the event with the caller's key instead of GetId(), and updates iteration and
        /// view even when the state is Destroyed.
        /// </summary>
        public void CallStateChanged(int key, WorldObjectData objectData)
        {
            // A null iteration keeps the current value: with current 3, null stays 3 and 5 becomes
            // 5.
            iteration = objectData.iteration ?? iteration;
            SetView(objectData);
            OnStateChanged?.Invoke(key, objectData);
        }
        public void CallStateChanged(WorldObjectData objectData)
        {
            // A Destroyed snapshot skips the view and iteration updates but is still raised, so
            // listeners can drop the object.
            if(objectData.CurrentState != WorldObjectData.State.Destroyed)
            {
                iteration = objectData.iteration ?? iteration;
                SetView(objectData);
            }

            OnStateChanged?.Invoke(GetId(), objectData);
        }
        public int GetId()
        {
            return id;
        }

        public int Iteration
        {
            get { return iteration; }
        }
        public string GetKey()
        {
            return key;
        }


        [Server]
        public void Terminate()
        {
            if (isServer)
            {
                // Marked important, so WorldSaver's handler saves the world immediately after
                // removing this object.
                CallStateChanged(new WorldObjectData { important = true, CurrentState = WorldObjectData.State.Destroyed });
            }
        }
        protected virtual void OnIterationChanged(int oldValue, int newValue) { }
        protected virtual void InitNotifications(WorldObjectData objectData)
        {
            var notifications = GetComponents<IWorldNotification>();

            foreach(var notif in notifications)
            {
                // Every notification receives the same data instance, stamped with this object's
                // key, and each one then reports back through CallStateChanged.
                objectData.Key = key;
                notif.Init(objectData);
                notif.OnStateChanged += CallStateChanged;
            }
        }
        public virtual void Init(WorldObjectData objectData)
        {
            id = objectData.id;
            // Unlike CallStateChanged, a missing iteration here resets the counter to 0 instead of
            // keeping the old value.
            iteration = objectData.iteration ?? 0;

            switch (objectData.CurrentState)
            {
                case WorldObjectData.State.Exist:
                    SetPosition(objectData);
                    SetRotation(objectData);
                    SetView(objectData);

                    break;
                case WorldObjectData.State.Destroyed:
                    // Unity defers Destroy to the end of the frame, so the position assignment
                    // below still runs on this object.
                    Destroy(gameObject);
                    break;
                default:
                    break;
            }
            // Runs for every state, so a snapshot that carries a position moves the transform even
            // when it is not in the Exist state.
            if (objectData.position.HasValue)
                this.transform.position = objectData.position.Value;
        }
        public void SetView(WorldObjectData data)
        {
            // On the first call, a View already present among the children is adopted; it is
            // initialized and kept when the data names no view or the same key. Otherwise it stays
            // as currentView and is replaced further down.
            if(currentView == null)
            {
                currentView = GetComponentInChildren<View>();

                if(currentView != null )
                {
                    if(data.View == null || data.View.key == currentView.Key)
                    {
                        currentView.Init(this, data);
                        return;
                    }
                }
            }

            if (data.View == null)
                return;

            ViewPrefabEntry skinPrefabEntry = data.View;
            View newView = null;

            // When the requested key is already shown, the view is neither recreated nor
            // re-initialized.
            if(currentView != null && currentView.Key == skinPrefabEntry.key)
            {
                return;
            }
            if(currentView == null)
            {
                newView = WorldCMS.Instance.InstantiateView<View>(transform, skinPrefabEntry.key);
            }
            else if (currentView != null && currentView.Key != skinPrefabEntry.key)
            {
                Destroy(currentView.gameObject);
                newView = WorldCMS.Instance.InstantiateView<View>(transform, skinPrefabEntry.key);
            }

            if(newView != null)
            {
                newView.Init(this, data);
                this.currentView = newView;
            }
            
        }
        public virtual void SetPosition(WorldObjectData data)
        {
            transform.position = data.position ?? transform.position;
        }
        public virtual void SetRotation(WorldObjectData data)
        {
            // A missing rotation resets to identity, while a missing position keeps the current
            // one.
            transform.rotation = data.rotation ?? Quaternion.identity;
        }
    }
}
