/*
 * A contract for items that raise an event with an int and return a Sprite.
 */
using System;
using UnityEngine;

namespace alrilix.economy
{
    public interface IInventoryItem
    {
        event Action<int> OnCountChanged;
        Sprite GetSprite();
    }
}
