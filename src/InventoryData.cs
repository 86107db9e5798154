/*
 * Serializable inventory: voxel block counts keyed by byte id, and item counts keyed by each
 * Item's Key string. The constructors turn an Item-keyed dictionary into string keys, and Convert
 * maps them back through WorldCMS.Instance.GetItem.
 */
using alrilix.economy;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace alrilix.core
{
    [System.Serializable]
    public class InventoryData
    {
        public Dictionary<byte, int> voxelBlocks = new Dictionary<byte, int>();
        public Dictionary<string, int> items = new Dictionary<string, int>();

        public InventoryData()
        {

        }

        public InventoryData(Dictionary<Item, int> inventory)
        {
            // ToDictionary throws on duplicate keys, so two Item entries sharing one Key cannot
            // both be stored.
            items = inventory.ToDictionary(k => k.Key.Key, k => k.Value);
        }

        public InventoryData(ReadOnlyDictionary<Item, int> inventory)
        {
            items = inventory.ToDictionary(k => k.Key.Key, k => k.Value);
        }

        public Dictionary<Item, int> Convert()
        {
            // Only items is converted; voxelBlocks is not part of the result.
            return items.Select(item => (WorldCMS.Instance.GetItem(item.Key), item.Value)).ToDictionary(k => k.Item1, k => k.Item2);
        }
    }
}
