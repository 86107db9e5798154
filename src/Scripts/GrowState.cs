/*
 * Pairs a growth iteration with a view key; the carrot plant prefab lists iterations 0 to 2.
 */
using System;

namespace alrilix.game
{
    [Serializable]
    public class GrowState
    {
        public int iteration;
        public string viewKey;
    }
}
