/*
 * Base for visual components bound to a world object. Init stores the object, subscribes to its
 * OnStateChanged event and turns the transform to face the saved direction. OnDestroy
 * unsubscribes. Subclasses override StateChangedHandler to react to changes.
 */
using UnityEngine;

namespace alrilix.core
{
    [CMSCategoryAttribute("View")]
    public abstract class View : MonoBehaviour
    {
        [SerializeField] protected string key;
        public string Key => key;
        protected WorldObject worldObject;
        public bool IsInitialized => worldObject != null;

        public virtual void Init(WorldObject worldObject, WorldObjectData data)
        {
            this.worldObject = worldObject;
            this.worldObject.OnStateChanged += StateChangedHandler;

            // A zero direction is skipped, because LookRotation has no defined rotation for it.
            if (data.direction.HasValue && data.direction.Value != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(data.direction.Value, Vector3.up);
            }
        }

        protected virtual void StateChangedHandler(int key, WorldObjectData data)
        {

        }

        private void OnDestroy()
        {
            if (worldObject == null)
            {
                return;
            }

            worldObject.OnStateChanged -= StateChangedHandler;
        }
    }
}
