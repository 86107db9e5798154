/*
 * Exposes dice rolls and inventory checks and additions to Yarn dialogue as static functions and
 * commands. Heroes are looked up by key through the world manager; a missing hero makes the checks
 * return false and makes add_item do nothing.
 */
using System.Linq;
using UnityEngine;
using Yarn.Unity;

namespace alrilix.game
{
    public class YarnUtils : MonoBehaviour
    {
        [YarnFunction("roll_dice")]
        public static int DiceRoll(int sides)
        {
            // Range's integer upper bound is exclusive, so +1 makes the roll 1..sides, e.g. 1 to 6
            // for sides 6.
            int result = UnityEngine.Random.Range(1, sides + 1);
            Debug.Log($"Бросок d{sides}: {result}");
            return result;
        }
    
        [YarnFunction("has_item")]
        public static bool HasItem(string heroKey, string itemKey)
        {
            economy.Inventory inventory = core.IWorldManager.instance.FindWithKey<economy.Inventory>(heroKey);
            if (inventory is null)
                return false;
            return inventory.slots.Any(item => item.item.Key == itemKey);
        }
        [YarnFunction("has_items")]
        public static bool HasItems(string heroKey, string itemKey, int count)
        {
            economy.Inventory inventory = core.IWorldManager.instance.FindWithKey<economy.Inventory>(heroKey);
            if (inventory is null)
                return false;
            core.WorldCMS.Instance.GetItem(itemKey);
            // Any ensures that FirstOrDefault below finds a slot; only that first matching slot's
            // amount is compared, not a sum across slots.
            bool has = inventory.slots.Any(a => a.item.Key == itemKey);
            if (!has) return false;
            var slot = inventory.slots.FirstOrDefault(a => a.item.Key == itemKey);
            return slot.amount >= count;
        }
        [YarnCommand("add_item")]
        public static void AddItem(string heroKey, string itemKey, int count)
        {
            core.WorldObject hero = core.IWorldManager.instance.FindWithKey<core.WorldObject>(heroKey);
            if (hero is null)
                return;
            var item = core.WorldCMS.Instance.GetItem(itemKey);
            hero.GetComponent<economy.Inventory>().AddItemInternal(new economy.ItemSlot { item = item, amount = count });
        }
    }
}
