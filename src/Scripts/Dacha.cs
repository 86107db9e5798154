/*
 * Shows an interaction marker on this object while a visiting player holds a garden tool. Visit
 * stores the player and raises OnVisit. If an item is held, it subscribes to inventory item
 * changes, creates the marker the first time it is needed, and the handler then keeps the marker's
 * visibility in step with the held item. Leave hides the marker, unsubscribes and raises OnLeave,
 * and OnDestroy removes the subscription of the last stored player.
 */
using KinematicCharacterController.Examples;
using alrilix.core;
using alrilix.economy;
using alrilix.graphics;
using alrilix.ui;
using UnityEngine;

namespace alrilix.game
{
    public class Dacha : WorldObject, IHandVisitable
    {
        public event System.Action<ExamplePlayer, object> OnVisit;
        public event System.Action<ExamplePlayer, object> OnLeave;

        private ExamplePlayer player;
        private InteractMarkerView interactMarker;

        public void Visit(ExamplePlayer player)
        {
            this.player = player;
            OnVisit?.Invoke(player, this);
            // With empty hands nothing is subscribed, so picking up a tool later does not show the
            // marker until the next Visit.
            if (player.Inventory.CurrentItem != null)
            {
                player.Inventory.OnCurrentItemChanged += CurrentItemChangedHandler;
                if (interactMarker == null)
                {
                    interactMarker = WorldCMS.Instance.InstantiateView<InteractMarkerView>(transform, "04a2f26e2d78c4542882a378822f49fc");
                    interactMarker.Init(player.FreeFly.terrainWorld.GetComponent<Terrain>(), Vector3.zero, false);
                }
                interactMarker.ChangeVisibility(player.Inventory.CurrentItem.IsGardenTool());
            }
        }

        private void CurrentItemChangedHandler(int arg1, int arg2)
        {
            interactMarker.ChangeVisibility(player.Inventory.CurrentItem != null && player.Inventory.CurrentItem.IsGardenTool());
        }

        public void Leave(ExamplePlayer hand)
        {
            if (interactMarker != null)
                interactMarker.ChangeVisibility(false);
            hand.Inventory.OnCurrentItemChanged -= CurrentItemChangedHandler;
            OnLeave?.Invoke(hand, this);
        }
        private void OnDestroy()
        {
            if (player != null && player.Inventory != null)
                player.Inventory.OnCurrentItemChanged -= CurrentItemChangedHandler;
        }
    }
}
