/*
 * Checks two behaviors. First, a world snapshot survives conversion to JSON and back under the
 * shared fsmStates settings. The snapshot holds an object with voxel edits, an object with a state
 * machine whose state is a custom subclass, and a stored flag. Second, the ID generator continues
 * numbering past the highest ID it has been told about.
 */
using System.Collections.Generic;
using alrilix;
using alrilix.core;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Dacha.Tests
{
    public class WorldJsonTests
    {
        /// <summary>
        /// A minimal concrete state with one field, so the test can tell whether both the subclass
        /// type and its data come back.
        /// </summary>
        private class IdleState : BaseState
        {
            public int patience;
            public override void EnterState(StateMachineAgent agent) { }
            public override void ExitState(StateMachineAgent agent) { }
        }

        [Fact]
        public void WorldDataRoundTripsThroughTheGameSettings()
        {
            var voxels = new VoxelWorldModifications();
            // The chunk key has a negative coordinate, and the origin entry with value 0 lets the
            // later count check show that zero-valued edits are kept.
            voxels.chunkDeltas[new Vector3Int(1, 0, -2)] = new VoxelChunkModifications
            {
                modifications = { [new Vector3Int(3, 4, 5)] = 2, [new Vector3Int(0, 0, 0)] = 0 }
            };
            var data = new WorldData
            {
                worldObjects = new Dictionary<int, WorldObjectData>
                {
                    [1] = new WorldObjectData
                    {
                        Key = "plant", iteration = 3, position = new Vector3(1.5f, 2.25f, -3f),
                        rotation = new Quaternion(0f, 0.7071068f, 0f, 0.7071068f), VoxelModifications = voxels
                    },
                    [2] = new WorldObjectData
                    {
                        Key = "trader", CurrentState = WorldObjectData.State.Destroyed,
                        FSM = new FSMData
                        {
                            currentState = "idle", entryState = "idle",
                            states = new Dictionary<string, BaseState> { ["idle"] = new IdleState { patience = 7 } }
                        }
                    }
                },
                variableStorageData = new VariableStorageData { boolValues = { ["$met_trader"] = true } }
            };

            // Both calls use the same settings, so whatever type information serialization writes
            // is what deserialization reads.
            string json = JsonConvert.SerializeObject(data, JSONSettings.fsmStates);
            var back = JsonConvert.DeserializeObject<WorldData>(json, JSONSettings.fsmStates);

            var plant = back.worldObjects[1];
            Assert.Equal(new Vector3(1.5f, 2.25f, -3f), plant.position.Value);
            Assert.Equal(0.7071068f, plant.rotation.Value.y);
            Assert.Equal(0.7071068f, plant.rotation.Value.w);
            Assert.Equal(3, plant.iteration);
            // direction was never set, so it is expected back as null rather than a default value.
            Assert.Null(plant.direction);
            var chunk = plant.VoxelModifications.chunkDeltas[new Vector3Int(1, 0, -2)];
            Assert.Equal(2, chunk.modifications[new Vector3Int(3, 4, 5)]);
            // A count of 2 confirms the zero-valued origin entry survived.
            Assert.Equal(2, chunk.modifications.Count);

            var trader = back.worldObjects[2];
            Assert.Equal(WorldObjectData.State.Destroyed, trader.CurrentState);
            Assert.Equal("idle", trader.FSM.currentState);
            // IsType fails if the state came back as anything other than IdleState, and patience
            // then checks the field data.
            Assert.Equal(7, Assert.IsType<IdleState>(trader.FSM.states["idle"]).patience);
            Assert.True(back.variableStorageData.boolValues["$met_trader"]);
        }

        [Fact]
        public void IdsContinueAfterTheHighestKnownOne()
        {
            // Seeded with 5, the first ID handed out is 6.
            var generator = new IDGenerator(5);
            Assert.Equal(6, generator.GetUniqueId());
            // After 10 is registered, the later registration of 3 does not lower the next ID,
            // which is 11.
            generator.RegisterExistingId(10);
            generator.RegisterExistingId(3);
            Assert.Equal(11, generator.GetUniqueId());
        }
    }
}
