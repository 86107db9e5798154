/*
 * Plant item asset with no behavior beyond the base Item.
 */
using alrilix.core;
using UnityEngine;

namespace alrilix.economy
{
    [CreateAssetMenu(fileName = "Plant", menuName = "Dacha/Plant")]
    public class PlantItem : Item
    {
    }
}
