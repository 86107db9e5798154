/*
 * A serializable cost of two floats; Scenes sets only time, so resources stays 0.
 */
using System;

namespace alrilix.economy
{
    [Serializable]
    public struct ItemCost
    {
        public float time;
        public float resources;
    }
}
