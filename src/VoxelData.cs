/*
 * Static, writable voxel settings: a chunk size pair and a block's world size.
 */
using UnityEngine;

namespace alrilix.core
{
    public static class VoxelData
    {
        public static Vector2Int ChunkSize = new Vector2Int(16, 25);
        public static Vector3 BlockSize = new Vector3(1, 0.5f, 1);
    }
}
