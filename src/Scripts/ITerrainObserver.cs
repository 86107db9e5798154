/*
 * A contract for objects initialised with the alrilix.core TerrainWorld.
 */
namespace alrilix.core
{
    public interface ITerrainObserver
    {
        void Init(TerrainWorld terrainWorld);
    }
}
