/*
 * Serializable containers for voxel edits: each chunk maps block positions to block values, and
 * the world maps chunk coordinates to those chunk maps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace alrilix {
    [Serializable]
    public class BlockDelta {
        public int x;
        public int y;
        public int z;
        public byte type;
    }
    [Serializable]
    public class VoxelChunkModifications {
        public Dictionary<Vector3Int, byte> modifications =new Dictionary<Vector3Int, byte>();
    }

    [Serializable]
    public class VoxelWorldModifications {
        public Dictionary<Vector3Int, VoxelChunkModifications> chunkDeltas = new Dictionary<Vector3Int, VoxelChunkModifications> ();
    }
}
