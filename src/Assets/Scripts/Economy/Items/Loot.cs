/*
 * Defines a world object carrying one item: Grab starts a pickup from the player's side, and Take
 * runs on the server to hand out a one-item slot and mark the object destroyed.
 */
using UnityEngine;
using alrilix.core;
using KinematicCharacterController.Examples;
using Mirror;
using alrilix.networking;

namespace alrilix.economy
{
    [CMSCategoryAttribute("Loot")]
    public class Loot : WorldObject
    {
        [SerializeField]
        private Item item;
        public Item Item => item;

        public Item Grab(ExamplePlayer hand)
        {
            // Unity's overloaded comparison makes a destroyed Loot equal to null, so no command is
            // sent for it; the item is returned either way.
            if (this != null)
            {
                hand.Inventory.CmdPickupItem(GetComponent<NetworkIdentity>());
            }
            return item;
        }

        [Server]
        public ItemSlot Take()
        {
            ItemSlot slot = new ItemSlot();
            slot.item = item;
            slot.amount = 1;
            // Reports the state Destroyed, flagged important, after the slot is built and before
            // it is returned.
            CallStateChanged(new WorldObjectData()
            {
                important = true,
                CurrentState = WorldObjectData.State.Destroyed
            });
            return slot;
        }
    }
}
