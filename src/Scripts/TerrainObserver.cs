using alrilix.core;
using Unity.Mathematics;
using UnityEngine;

namespace alrilix.game
{
    /// <summary>
    /// Base for components that react to TerrainWorld chunk changes; subclasses override
    /// OnChunkChanged.
    /// </summary>
    public abstract class TerrainObserver : MonoBehaviour, ITerrainObserver
    {
        protected TerrainWorld terrainWorld;

        // Called once at creation
        public virtual void Init(TerrainWorld terrainWorld)
        {
            this.terrainWorld = terrainWorld;
            // The subscription lasts until OnDestroy; calling Init twice subscribes twice.
            this.terrainWorld.OnChunkChanged += OnChunkChanged;
        }

        // Called when the TerrainWorld notifies us of a new chunk
        public virtual void OnChunkChanged(TerrainWorld terrainWorld, Vector2Int chunkCoord)
        {
        }

        // Called whenever terrain deformation occurs
        public virtual void OnTerrainChanged()
        {
        }

        public void OnDestroy()
        {
            // terrainWorld stays null when Init never ran.
            if (terrainWorld != null)
                terrainWorld.OnChunkChanged -= OnChunkChanged;
        }
    }
}
