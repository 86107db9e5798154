/*
 * Keeps a player's item slots in a Mirror SyncList and tracks which slot is selected. Init fills
 * the slots from saved data or a default set, hooks number-key hotbar input, and builds the hotbar
 * and cooldown views. Pickups run on the server: CmdPickupItem has the Loot Take itself, then
 * merges the returned slot into a matching stack or appends it. List changes raise
 * OnInventoryChanged, and selection changes raise OnCurrentItemChanged with the new and the old
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using alrilix.core;
using alrilix.ui;
using Cysharp.Threading.Tasks;
using KinematicCharacterController.Examples;
using alrilix.input;
using alrilix.game;

namespace alrilix.economy
{
    [Serializable]
    public struct ItemSlot
    {
        public Item item;
        public int amount;
        public bool IsEmpty => amount == 0;
    }

    public class Inventory : NetworkBehaviour
    {

        [SerializeField]
        public readonly SyncList<ItemSlot> slots = new SyncList<ItemSlot>();

        /// <summary>
        /// -1 means no slot is selected.
        /// </summary>
        private int currentItemIndex = -1;
        private ExamplePlayer player;
        private Item currentItem;
        private InputSystem input;
        public Item CurrentItem => currentItem;
        public int CurrentItemIndex
        {
            get => currentItemIndex;
            set
            {
                int oldValue = currentItemIndex;
                // Choosing the index already selected, or one at or past the slot count,
                // deselects: the index becomes -1 and the current item falls back to the item
                // under a fixed CMS key. Example: with index 2 selected, pressing 3 again returns
                // to -1.
                if (currentItemIndex == value || value >= slots.Count)
                {
                    currentItemIndex = -1;
                    currentItem = WorldCMS.Instance.GetItem("30be5298ad985a74cb03c0cb96d2a6b2");

                    OnCurrentItemChanged?.Invoke(currentItemIndex, oldValue);
                }
                else
                {
                    currentItemIndex = value;
                    currentItem = slots[currentItemIndex].item;

                    OnCurrentItemChanged?.Invoke(currentItemIndex, oldValue);
                }
            }
        }

        public event Action<int, int> OnCurrentItemChanged;
        public event Action OnInventoryChanged;

        public void Init(ExamplePlayer player, InventoryData data)
        {
            this.player = player;

            input = player.Input;
            input.Player.HotbarSelected.performed += HotbarSelectedHandler;

            // Without saved data the player starts with one hand and one carrot seed.
            if (data == null)
            {
                data = new InventoryData
                {
                    items = new Dictionary<string, int>
                        {
                            { "hand", 1},
                            { "seed-carrot", 1}
                        }
                };
            }
            foreach (var item in data.Convert())
                slots.Add(new ItemSlot { item = item.Key, amount = item.Value });
            // Selects index 1, the second slot in the order Convert produced.
            CurrentItemIndex = 1;

            // Subscribed after the initial fill, so those adds do not raise OnInventoryChanged
            // through this handler.
            slots.Callback += (op, index, oldItem, newItem) =>
            OnInventoryChanged?.Invoke();

            var hotbar = UIFactory.Instance.CreateUIView<UIViewQuickPanel>("quick-panel", "footer");
            hotbar.Init(GetComponent<ExamplePlayer>());

            var cooldown = UIFactory.Instance.CreateUIView<UIViewCooldown>("cooldown",GetComponent<FreeFly>().uiAnchor, ColliderUtils.ExtremePointType.Center);
            cooldown.Init(GetComponent<FreeFly>());
        }

        private void HotbarSelectedHandler(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
        {
            // Offsets the pressed key's code from Digit1, so Digit1 gives index 0, Digit2 gives 1,
            // and so on.
            int index = (int)((UnityEngine.InputSystem.Controls.KeyControl)ctx.control).keyCode - (int)UnityEngine.InputSystem.Key.Digit1;
            CurrentItemIndex = index;
        }

        /// <summary>
        /// Mirror command: called by the owning client, the body runs on the server. A null
        /// identity, or an object without a Loot, is ignored.
        /// </summary>
        [Command]
        public void CmdPickupItem(NetworkIdentity itemNetIdentity)
        {
            if (itemNetIdentity == null)
                return;
            var item = itemNetIdentity.GetComponent<Loot>();
            if (item == null)
                return;
            var slot = item.Take();
            AddItemInternal(slot);
        }

        [Server]
        internal void AddItemInternal(ItemSlot slot)
        {
            // Stacks match by item reference: picking up one carrot when a slot holds 3 leaves
            // that slot at 4. ItemSlot is a struct, so the entry is reassigned whole, and the
            // SyncList records that assignment as a change.
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].item == slot.item)
                {
                    slot.amount += slots[i].amount;
                    slots[i] = slot;
                    return;
                }
            }
            // With no matching item, the slot is appended at the end.
            slots.Add(slot);
        }

        private void HandleToolPick()
        {
        }

        private void Update()
        {
            HandleToolPick();
        }
    }
}
