/*
 * Holds one chunk's grid of block values and turns it into a mesh with one submesh per block type,
 * which it gives to the filter and the collider. Initialize fills the grid from a callback and
 * builds the mesh; SetBlock changes one cell, records it in the modification map and rebuilds the
 * whole mesh. A face is emitted only when the neighbour cell inside this chunk is empty, and
 * neighbouring chunks are never checked, so faces on the chunk border are always built.
 */
using System.Collections.Generic;
using alrilix.core;
using UnityEngine;

namespace alrilix{

    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))]
    public class VoxelChunk : MonoBehaviour {
        public Vector3Int chunkCoord;
        private byte[,,] blocks;
        /// <summary>
        /// Edits keyed by block position inside the chunk; Initialize can replace this with a map
        /// passed from outside, which is then shared by reference, so SetBlock writes straight into
        /// it.
        /// </summary>
        private Dictionary<Vector3Int, byte> modifications = new Dictionary<Vector3Int, byte>();
        public Dictionary<Vector3Int, byte> Modifications { get { return modifications; } }
        private MeshFilter mf;
        private MeshCollider mc;
        private MeshRenderer mr;
        [SerializeField] private List<Material> materials = new List<Material>();
        private Vector3 blockPos;
        private bool waitUntil=false;
        private string message;

        private void Awake () {
            mf = GetComponent<MeshFilter> ();
            mc = GetComponent<MeshCollider> ();
            mr = GetComponent<MeshRenderer> ();
            // The z extent of the grid uses ChunkSize.x, as every loop and bounds check in this
            // class does.
            blocks = new byte[VoxelData.ChunkSize.x, VoxelData.ChunkSize.y, VoxelData.ChunkSize.x];
        }
        /// <summary>
        /// The getter is called once per cell with chunk-local x, y, z; a null modification map
        /// keeps the chunk's own map.
        /// </summary>
        public void Initialize (System.Func<int, int, int, byte> blockGetter, Dictionary<Vector3Int, byte> modifications) {
            if (modifications != null) {
                this.modifications = modifications;
            }

            for (int x = 0; x < VoxelData.ChunkSize.x; x++) {
                for (int y = 0; y < VoxelData.ChunkSize.y; y++) {
                    for (int z = 0; z < VoxelData.ChunkSize.x; z++) {
                        byte b = blockGetter.Invoke (x, y, z);
                        blocks[x, y, z] = b;
                    }
                }
            }
            RebuildMesh ();
        }
        /// <summary>
        /// Coordinates outside the chunk are ignored, with no record and no rebuild.
        /// </summary>
        public void SetBlock (int x, int y, int z, byte value) {
            if (x >= 0 && y >= 0 && z >= 0 && x < VoxelData.ChunkSize.x && y < VoxelData.ChunkSize.y && z < VoxelData.ChunkSize.x) {
                blocks[x, y, z] = value;
                modifications[new Vector3Int (x, y, z)] = value;
                RebuildMesh ();
            }
        }
        private bool IsBlockAt (int x, int y, int z) {
            if (x >= 0 && x < VoxelData.ChunkSize.x && y >= 0 && y < VoxelData.ChunkSize.y && z >= 0 && z < VoxelData.ChunkSize.x) {
                // Any non-zero value counts as solid whatever its type, so faces between two
                // different block types are hidden.
                if (blocks[x, y, z] >= 1) {
                    return true;
                }
            }
            return false;
        }

        public async void RebuildMesh () {
            // SUBMESH LISTS
            int typesCount = mr.materials.Length;
            // The submesh count comes from the renderer's current materials; block value b goes to
            // submesh b-1, so values must lie between 1 and that count.
            var v = new List<Vector3>[typesCount];
            var tr = new List<int>[typesCount];
            var uv = new List<Vector2>[typesCount];
            var n = new List<Vector3>[typesCount];
            // Faces emitted so far in each submesh; face k of a submesh owns vertices 4k to 4k+3.
            int[] index = new int[typesCount];
            // INIT LISTS
            for (int i = 0; i < typesCount; i++) {
                v[i] = new List<Vector3>();
                n[i] = new List<Vector3>();
                uv[i] = new List<Vector2>();
                tr[i] = new List<int>();
            }
            Vector3[] dirs = {
                Vector3.up,
                Vector3.down,
                Vector3.left,
                Vector3.right,
                Vector3.forward,
                Vector3.back
            };
            // Four corners for each face, in the same order as dirs, as offsets within a unit
            // block.
            Vector3[,] p = {
         { new Vector3 (0, 1, 0), new Vector3 (1, 1, 0), new Vector3 (1, 1, 1), new Vector3 (0, 1, 1) },
         { new Vector3 (0, 0, 0), new Vector3 (0, 0, 1), new Vector3 (1, 0, 1), new Vector3 (1, 0, 0) },
            { new Vector3 (0, 0, 0), new Vector3 (0, 1, 0), new Vector3 (0, 1, 1), new Vector3 (0, 0, 1) },
         { new Vector3 (1, 0, 0), new Vector3 (1, 0, 1), new Vector3 (1, 1, 1), new Vector3 (1, 1, 0) },
         { new Vector3 (0, 0, 1), new Vector3 (0, 1, 1), new Vector3 (1, 1, 1), new Vector3 (1, 0, 1) },
         { new Vector3 (0, 0, 0), new Vector3 (1, 0, 0), new Vector3 (1, 1, 0), new Vector3 (0, 1, 0) }
      };

            for (int x = 0; x < VoxelData.ChunkSize.x; x++) {
                for (int y = 0; y < VoxelData.ChunkSize.y; y++) {
                    for (int z = 0; z < VoxelData.ChunkSize.x; z++) {

                        byte b = blocks[x, y, z];
                        if (b != 0) {

                            int typeIndex = b - 1;
                            blockPos = Vector3.Scale (new Vector3 (x, y, z), VoxelData.BlockSize);
                            for (int f = 0; f < 6; f++) {
                                Vector3Int dir = Vector3Int.RoundToInt(dirs[f]);
                                if (!IsBlockAt (x + dir.x, y + dir.y, z + dir.z)) {
                                    // Corners are added in reverse order, so the UVs come out as
                                    // (0,1), (1,1), (1,0), (0,0), and the two triangles below use
                                    // local indices 0-1-2 and 0-2-3.
                                    for (int vi = 3; vi >= 0; vi--) {
                                        v[typeIndex].Add (blockPos + Vector3.Scale (p[f, vi], VoxelData.BlockSize));
                                        n[typeIndex].Add (dirs[f]);
                                        uv[typeIndex].Add (new Vector2 (vi == 1 || vi == 2 ? 1 : 0, vi < 2 ? 0 : 1));
                                    }
                                    tr[typeIndex].Add (index[typeIndex] * 4);
                                    tr[typeIndex].Add (index[typeIndex] * 4 + 1);
                                    tr[typeIndex].Add (index[typeIndex] * 4 + 2);
                                    tr[typeIndex].Add (index[typeIndex] * 4);
                                    tr[typeIndex].Add (index[typeIndex] * 4 + 2);
                                    tr[typeIndex].Add (index[typeIndex] * 4 + 3);
                                    index[typeIndex]++;
                                }
                            }
                        }
                    }
                }
            }

            BuildMesh (typesCount, v, n, tr, uv);
        }
        private void Update () {
            if (Input.GetKeyDown (KeyCode.Equals)) {
                waitUntil = !waitUntil;
            }
        }

        /// <summary>
        /// Joins the per-type lists into one vertex buffer and shifts each submesh's triangle
        /// indices by the number of vertices before it: if type 0 has 8 vertices, index 0 of type 1
        /// becomes 8. The triangle lists are changed in place.
        /// </summary>
        private void BuildMesh (int typeCount, List<Vector3>[] verts, List<Vector3>[] norms, List<int>[] tris, List<Vector2>[] uvs) {
            List<Vector3> allVerts = new List<Vector3> ();
            List<Vector3> allNorms = new List<Vector3> ();
            List<Vector2> allUVs = new List<Vector2> ();
            int[] prevVertCounts = new int[typeCount];
            int totalCount = 0;

            // PHASE 1: Collect all vertices, normals, UVs
            for (int i = 0; i < typeCount; ++i) {
                prevVertCounts[i] = totalCount; // store count of previous verts

                allVerts.AddRange (verts[i]);
                allNorms.AddRange (norms[i]);
                allUVs.AddRange (uvs[i]);

                totalCount += verts[i].Count;
            }

            Mesh mesh = new Mesh { subMeshCount = typeCount };
            mesh.SetVertices (allVerts);
            mesh.SetNormals (allNorms);
            mesh.SetUVs (0, allUVs);

            // PHASE 2: Adjust triangles to account for verts of previous types
            for (int i = 0; i < typeCount; ++i) {
                List<int> tri = tris[i];

                for (int j = 0; j < tri.Count; ++j)
                    tri[j] += prevVertCounts[i];

                mesh.SetTriangles (tri.ToArray (), i);
            }
            mesh.RecalculateBounds ();
            // The previous mesh is destroyed before the new one is assigned, and the collider gets
            // the same new mesh.
            Destroy (mf.sharedMesh);
            mf.mesh = mesh;
            mc.sharedMesh = mesh;
            // The renderer's materials are then replaced from the serialized list, so its length
            // sets the submesh count for the next rebuild.
            mr.materials = materials.ToArray ();
        }
    }
}
