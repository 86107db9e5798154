/*
 * Serializable save model: world objects by id, plus named float, bool and string variables.
 * WorldObjectData describes one object's key, existence, pose, state machine, view, voxel changes
 * and inventory. Its nullable fields can be absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace alrilix.core
{
    [System.Serializable]
    public class WorldData
    {
        public Dictionary<int, WorldObjectData> worldObjects;
        public VariableStorageData variableStorageData;
    }

    [System.Serializable]
    public class VariableStorageData
    {
        public Dictionary<string, float> floatValues = new Dictionary<string, float>();
        public Dictionary<string, bool> boolValues = new Dictionary<string, bool>();
        public Dictionary<string, string> stringValues = new Dictionary<string, string>();
    }

    [System.Serializable]
    public struct WorldObjectData : System.IEquatable<WorldObjectData>
    {
        [JsonIgnore]
        public bool important;

        /// <summary>
        /// Not written to JSON, so the id comes from the worldObjects dictionary key on load;
        /// WODispatcher.Create assigns it.
        /// </summary>
        [JsonIgnore]
        public int id;

        public string Key;
        public State CurrentState;
        public int? iteration;
        public Vector3? position;
        public Vector3? direction;

        public Quaternion? rotation;
        public FSMData FSM;
        public ViewPrefabEntry View;
        public VoxelWorldModifications VoxelModifications;
        public InventoryData inventoryData;

        public bool Equals(WorldObjectData other)
        {
            // Equality compares only CurrentState and iteration. Two objects with different keys
            // or positions but the same state and iteration count as equal.
            return CurrentState == other.CurrentState && iteration == other.iteration;
        }

        public enum State
        {
            Exist,
            Destroyed
        }
    }
}
