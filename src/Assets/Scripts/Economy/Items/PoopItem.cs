/*
 * Spawns the world object named by spawnKey at the target point when used on terrain; other
 * contexts do nothing because base Apply is not called.
 */
using alrilix.core;
using alrilix.game;
using UnityEngine;

namespace alrilix.economy
{
    [CreateAssetMenu(fileName = "Poop", menuName = "Dacha/Poop")]
    public class PoopItem : Item
    {
        [CMSKey("Loot")]
        [SerializeField] private string spawnKey;

        public override void Apply(UseContext context)
        {
            if (context is not TerrainContext terrainContext)
                return;

            IWorldManager.instance.Create(new WorldObjectData { Key = spawnKey, position = terrainContext.targetPoint});
        }

        /// <summary>
        /// Always this item's own cost, even for a LootContext.
        /// </summary>
        public override ItemCost GetCost(UseContext context)
        {
            return cost;
        }
    }
}
