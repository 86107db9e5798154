/*
 * A world-manager contract with a static shared instance field, per-connection player spawning,
 * creation from WorldObjectData and lookup by key.
 */
using Mirror;
using UnityEngine;

namespace alrilix.core
{
    public interface IWorldManager
    {
        public static IWorldManager instance;

        void SpawnPlayer(NetworkConnectionToClient conn);
        void Create(WorldObjectData data);
        T FindWithKey<T>(string key) where T : Component;
    }
}
