/*
 * Swaps a plant's visual when its growth state changes. It finds the Plant in its parents and
 * waits for the first growth-state event. It then unsubscribes and has WorldCMS instantiate the
 * view named by the new state's key under the same parent.
 */
using UnityEngine;
using alrilix.core;
using alrilix.game;

namespace alrilix.graphics
{
    public class PlantView : View
    {
        private Plant plant;
        private void Start()
        {
            plant = GetComponentInParent<Plant>();
            if (plant == null)
            {
                return;
            }
            plant.OnGrowStateChanged += GrowStateChangedHandler;
        }

        private void GrowStateChangedHandler(GrowState growState)
        {
            plant.OnGrowStateChanged -= GrowStateChangedHandler;
            WorldCMS.Instance.InstantiateView(transform.parent, growState.viewKey);
        }
        protected override void StateChangedHandler(int key, WorldObjectData data)
        {
        }
    }
}
