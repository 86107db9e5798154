/*
 * A contract for objects initialised from WorldObjectData that raise an event carrying an int and
 * data.
 */
using System;

namespace alrilix.core
{
    public interface IWorldNotification
    {
        event Action<int, WorldObjectData> OnStateChanged;
        void Init(WorldObjectData objectData);
    }
}
