/*
 * Builds a fixed grid of voxel chunks as children of this world object and sends block edits to
 * the right chunk. Each cell's value comes from a Perlin height field, or from a flattened area
 * around the object tagged spawn-point; a stored modification overrides both. An edit updates the
 * chunk, stores that chunk's modification map under its coordinate, and publishes the whole
 * modification set through CallStateChanged. Saved modifications passed to Init are applied again
 * during generation.
 */
using System.Collections.Generic;
using alrilix.core;
using UnityEngine;
namespace alrilix {
    public class VoxelWorld : WorldObject {
        public GameObject chunkPrefab;
        public int worldChunksX = 4;
        public int worldChunksY = 1;
        public int worldChunksZ = 4;
        /// <summary>
        /// Scratch fields that each edit call overwrites.
        /// </summary>
        private Vector3Int global = Vector3Int.zero;
        private Vector3Int local = Vector3Int.zero;
        private Vector3 world = Vector3.zero;
        private VoxelWorldModifications modifications;
        public VoxelWorldModifications Modifications { get => modifications; }
        private Dictionary<Vector3Int, VoxelChunk> chunks = new Dictionary<Vector3Int, VoxelChunk> ();
        public float threshold = 0.2f;

        public override void Init (WorldObjectData objectData) {
            base.Init (objectData);
            Generate (objectData.VoxelModifications);
        }
        /// <summary>
        /// A null argument starts an empty modification set; otherwise the given set is kept by
        /// reference and extended by later edits.
        /// </summary>
        private void Generate (VoxelWorldModifications voxelWorldModifications) {
            Dictionary<Vector3Int, VoxelChunkModifications> modifications=null;
            if(voxelWorldModifications!=null){
                this.modifications=voxelWorldModifications;
                modifications=this.modifications.chunkDeltas;
            } else {
                this.modifications=new VoxelWorldModifications();
                modifications=this.modifications.chunkDeltas;
            }
            
            // Looked up once per generation; without a tagged object every cell uses the noise.
            GameObject spawnPoint=GameObject.FindGameObjectWithTag("spawn-point");
           
            for (int cx = 0; cx < worldChunksX; cx++) {
                for (int cy = 0; cy < worldChunksY; cy++) {
                    for (int cz = 0; cz < worldChunksZ; cz++) {
                        Vector3Int chunkCoord = new Vector3Int (cx, cy, cz);
                        // The chunk origin is the coordinate times BlockSize times ChunkSize.x on
                        // every axis, y included.
                        Vector3 worldChunkPos = Vector3.Scale (chunkCoord, VoxelData.BlockSize) * VoxelData.ChunkSize.x;
                        GameObject go = Instantiate (chunkPrefab, worldChunkPos, Quaternion.identity, transform);
                        VoxelChunk chunk = go.GetComponent<VoxelChunk> ();
                        chunk.chunkCoord = chunkCoord;
                        VoxelChunkModifications mod=null;
                        modifications?.TryGetValue (chunkCoord, out mod);

                        // The chunk receives the stored edit map itself, so its later SetBlock
                        // calls write into this world's chunkDeltas entry.
                        chunk.Initialize ((wx, wy, wz) => {
                            byte value = 0;
                            // spawn hole

                            if(spawnPoint!=null){
                                // Horizontal distance between the spawn point and this cell,
                                // taking the cell as the chunk origin plus its x and z indices.
                                Vector2 g1=new Vector2(spawnPoint.transform.position.x,spawnPoint.transform.position.z);
                                Vector2 g2=new Vector2(worldChunkPos.x,worldChunkPos.z) + new Vector2(wx,wz);
                                float distance=Vector2.Distance(g1,g2);
                                // Within 32 units of the spawn point, cells below the spawn
                                // point's height are solid and cells at or above it are empty,
                                // which leaves a flat clearing at spawn height.
                                if(distance<32f && wy*VoxelData.BlockSize.y<spawnPoint.transform.position.y){
                                    value=1;
                                } else if(distance<32f) {
                                    value=0;
                                } else {
                                    value = PerlinGetter(chunk.chunkCoord, wx, wy, wz, mod);
                                }
                            } else {
                                value = PerlinGetter(chunk.chunkCoord, wx, wy, wz, mod);
                            }
                            
                            // A stored edit for this chunk-local position overrides the generated
                            // value.
                            if (modifications != null && mod != null && mod.modifications.TryGetValue (new Vector3Int(wx,wy,wz), out byte mValue)) {
                                value = mValue;
                            }
                            return value;
                        }, mod?.modifications);
                        chunks[chunkCoord] = chunk;
                    }
                }
            }
        }
        /// <summary>
        /// A cell is solid when wy is at or below floor(Perlin(gx*0.05, gz*0.05) * ChunkSize.y/2) +
        /// 8, where gx and gz are the global block column; with ChunkSize.y of 64 and noise 0.5 the
        /// level is 24. Only the x and z of chunkPos are used, so every vertical layer of chunks
        /// gets the same level against its local wy.
        /// </summary>
        private byte PerlinGetter (Vector3 chunkPos, int wx, int wy, int wz, VoxelChunkModifications mod) {
            byte result = 0;
            float scale = 0.05f;
            int height = VoxelData.ChunkSize.y / 2;
            int farmLandLevel = Mathf.FloorToInt(Mathf.PerlinNoise((wx + chunkPos.x * VoxelData.ChunkSize.x) * scale, (wz + chunkPos.z * VoxelData.ChunkSize.x) * scale) * height)+8;
            if (wy <= farmLandLevel) {
                result = 1;
            } else {
                result = 0;
            }
            if (modifications != null && mod != null && mod.modifications.TryGetValue (new Vector3Int(wx,wy,wz), out byte mValue)) {
                result = mValue;
            }
            return result;
        }

        /// <summary>
        /// Divides by BlockSize and floors to get the block, divides by the chunk size and floors
        /// to get the chunk, and takes the absolute remainder as the index inside the chunk. With
        /// BlockSize 1 and ChunkSize.x 16, x 20.5 gives block 20, chunk 1, local 4.
        /// </summary>
        public void EditBlock (Vector3 worldPos, byte value) {
            global =
                Vector3Int.FloorToInt (new Vector3 (worldPos.x / VoxelData.BlockSize.x, worldPos.y / VoxelData.BlockSize.y, worldPos.z / VoxelData.BlockSize.z));
            Vector3Int chunkPos =
                new Vector3Int (Mathf.FloorToInt ((float)global.x / VoxelData.ChunkSize.x), Mathf.FloorToInt ((float)global.y / VoxelData.ChunkSize.y), Mathf.FloorToInt ((float)global.z / VoxelData.ChunkSize.x));
            local =
                new Vector3Int (Mathf.Abs (global.x % VoxelData.ChunkSize.x), Mathf.Abs (global.y % VoxelData.ChunkSize.y), Mathf.Abs (global.z % VoxelData.ChunkSize.x));

            // A position outside the generated chunks changes nothing and publishes nothing.
            if (chunks.TryGetValue (chunkPos, out VoxelChunk chunk)) {
                chunk.SetBlock (local.x, local.y, local.z, value);
                // The chunk's own map is stored under its coordinate, so the published set holds
                // that chunk's latest edits.
                if(!modifications.chunkDeltas.ContainsKey(chunkPos)){
                    modifications.chunkDeltas[chunkPos] = new VoxelChunkModifications();
                } 
                modifications.chunkDeltas[chunkPos].modifications = chunk.Modifications;
                CallStateChanged(new WorldObjectData(){important=true,VoxelModifications=modifications}); 
            }
        }

        public void RemoveBlock (Vector3 worldPos) {
            global =
                Vector3Int.FloorToInt (new Vector3 (worldPos.x / VoxelData.BlockSize.x, worldPos.y / VoxelData.BlockSize.y, worldPos.z / VoxelData.BlockSize.z));
            Vector3Int chunkPos =
                new Vector3Int (Mathf.FloorToInt ((float)global.x / VoxelData.ChunkSize.x), Mathf.FloorToInt ((float)global.y / VoxelData.ChunkSize.y), Mathf.FloorToInt ((float)global.z / VoxelData.ChunkSize.x));
            local =
                new Vector3Int (Mathf.Abs (global.x % VoxelData.ChunkSize.x), Mathf.Abs (global.y % VoxelData.ChunkSize.y), Mathf.Abs (global.z % VoxelData.ChunkSize.x));

            if (chunks.TryGetValue (chunkPos, out VoxelChunk chunk)) {
                // Value 0 marks an empty cell.
                chunk.SetBlock (local.x, local.y, local.z, 0);
                if(!modifications.chunkDeltas.ContainsKey(chunkPos)){
                    modifications.chunkDeltas[chunkPos] = new VoxelChunkModifications();
                }
                modifications.chunkDeltas[chunkPos].modifications=chunk.Modifications;
                CallStateChanged(new WorldObjectData(){important=true,VoxelModifications=modifications});
            }
        }
        public void AddBlock (Vector3 worldPos) {
            global =
                Vector3Int.FloorToInt (new Vector3 (worldPos.x / VoxelData.BlockSize.x, worldPos.y / VoxelData.BlockSize.y, worldPos.z / VoxelData.BlockSize.z));
            Vector3Int chunkPos =
                new Vector3Int (Mathf.FloorToInt ((float)global.x / VoxelData.ChunkSize.x), Mathf.FloorToInt ((float)global.y / VoxelData.ChunkSize.y), Mathf.FloorToInt ((float)global.z / VoxelData.ChunkSize.x));
            Vector3Int localPos =
                new Vector3Int (Mathf.Abs (global.x % VoxelData.ChunkSize.x), Mathf.Abs (global.y % VoxelData.ChunkSize.y), Mathf.Abs (global.z % VoxelData.ChunkSize.x));

            if (chunks.TryGetValue (chunkPos, out VoxelChunk chunk)) {
                // Adding always places value 1, which renders with submesh 0.
                chunk.SetBlock (localPos.x, localPos.y, localPos.z, 1);
                if(!modifications.chunkDeltas.ContainsKey(chunkPos)){
                    modifications.chunkDeltas[chunkPos] = new VoxelChunkModifications();
                }
                modifications.chunkDeltas[chunkPos].modifications=chunk.Modifications;
                CallStateChanged(new WorldObjectData(){important=true,VoxelModifications=modifications});

                // The six chunks that share a face with this one, offset by one on exactly one
                // axis, are rebuilt as well.
                for (int x = -1; x <= 1; x++) {
                    for (int y = -1; y <= 1; y++) {
                        for (int z = -1; z <= 1; z++) {
                            if ((Mathf.Abs (x) + Mathf.Abs (y) + Mathf.Abs (z)) == 1) {
                                Vector3Int neighborChunkPos = chunkPos + new Vector3Int (x, y, z);
                                if (chunks.TryGetValue (neighborChunkPos, out VoxelChunk neighborChunk)) {
                                    neighborChunk.RebuildMesh ();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
