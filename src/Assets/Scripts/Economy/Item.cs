/*
 * Base asset for all items: it holds the key, icon, cost and flags, and routes each use by the
 * runtime type of the context. A LootContext grabs the targeted loot, an NPCContext visits the
 * NPC, and any other context does nothing unless a subclass overrides Apply. Costs for loot come
 * from the looted item; every other context uses this item's own cost.
 */
using System;
using alrilix.core;
using UnityEngine;
using KinematicCharacterController.Examples;
using alrilix.game;

namespace alrilix.economy
{
    [CMSCategoryAttribute("Item")]
    public abstract class Item : ScriptableObject, IInventoryItem
    {
        [SerializeField] protected string key;
        [SerializeField] protected bool isStackable = false;
        [SerializeField] protected bool isGardenTool = false;
        [SerializeField] protected Sprite icon;
        [SerializeField] protected ItemCost cost;
        public string Key => key;
        public string Name;
        public string Description;

        public event Action<int> OnCountChanged;

        public virtual void Apply(UseContext context)
        {
            // Pattern matching picks the protected overload; those overloads are virtual, so a
            // subclass can change one case without redoing the dispatch.
            if (context is LootContext lootContext)
                Apply(lootContext);
            else if (context is NPCContext npcContext)
                Apply(npcContext);
        }
        public virtual ItemCost GetCost(UseContext context)
        {
            if (context is LootContext lootContext)
                return GetCost(lootContext);
            else
                return cost;
        }
        public virtual void OnComplite(UseContext context)
        {
        }
        protected virtual void Apply(LootContext lootContext)
        {
            lootContext.loot.Grab(lootContext.player);
        }
        protected virtual void Apply(NPCContext npcContext)
        {
            npcContext.npc.Visit();
        }
        protected virtual ItemCost GetCost(LootContext lootContext)
        {
            // Returns the cost of the item the loot carries, not the cost of the item being used.
            return lootContext.loot.Item.cost;
        }

        public Sprite GetSprite()
        {
            return icon;
        }

        public string GetDescription()
        {
            return Description;
        }

        public int GetCount()
        {
            // Always 1, whatever amount the inventory slot holds.
            return 1;
        }

        public bool IsStackable()
        {
            return isStackable;
        }
        public bool IsGardenTool()
        {
            return isGardenTool;
        }
    }
}
