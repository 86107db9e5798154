/*
 * Spawns the plant keyed by plantKey at the target point when used on terrain, while loot and NPC
 * contexts get the base behavior.
 */
using Cysharp.Threading.Tasks;
using alrilix.core;
using alrilix.game;
using UnityEngine;

namespace alrilix.economy
{
    [CreateAssetMenu(fileName = "Seed", menuName = "Dacha/Seed")]
    public class SeedItem : Item
    {
        [CMSKey("Plant")]
        [SerializeField] private string plantKey;

        public override void Apply(UseContext context)
        {
            // Base runs first; for a TerrainContext it does nothing, so only one of the two
            // effects happens.
            base.Apply(context);
            if (!(context is TerrainContext terrainContext))
                return;
            IWorldManager.instance.Create(new WorldObjectData { Key = plantKey, position = terrainContext.targetPoint});
        }
    }
}
