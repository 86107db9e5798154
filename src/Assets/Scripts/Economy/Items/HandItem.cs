/*
 * Hand item; used on loot, it grabs the loot through the base behavior.
 */
using alrilix.core;
using alrilix.game;
using UnityEngine;

namespace alrilix.economy
{
    [CreateAssetMenu(fileName = "Hand", menuName = "Dacha/Hand")]
    public class HandItem : Item
    {
        protected override void Apply(LootContext lootContext)
        {
            base.Apply(lootContext);
        }
    }
}
