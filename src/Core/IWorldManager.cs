using Mirror;

namespace alrilix.core
{
    public interface IWorldManager
    {
        public static IWorldManager instance;

        void SpawnPlayer(NetworkConnectionToClient conn);
        void Create(WorldObjectData data);
    }
}
