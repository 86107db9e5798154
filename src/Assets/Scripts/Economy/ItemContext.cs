/*
 * Holds the context objects passed to Item.Apply and GetCost; items choose their behavior by the
 * subclass they receive, and UseContext itself carries nothing.
 */
using KinematicCharacterController.Examples;
using alrilix.core;
using alrilix.game;
using System;
using UnityEngine;
using NetTerrainWorld = alrilix.networking.TerrainWorld;

namespace alrilix.economy
{
    public abstract class UseContext
    {

    }
    [Serializable]
    public class TerrainContext : UseContext
    {
        /// <summary>
        /// The tools multiply amount and brushSize by their own fields of the same name.
        /// </summary>
        public float amount;
        public float brushSize;
        public float height;

        [HideInInspector] public Vector3 targetPoint;
        [HideInInspector] public Vector3 sourcePoint;
        [HideInInspector] public Vector3 normal;

        /// <summary>
        /// Tools branch on which of these is set: a local terrain, a networked terrain, or a voxel
        /// world.
        /// </summary>
        [HideInInspector] public TerrainWorld terrain;
        [HideInInspector] public NetTerrainWorld netTerrain;
        [HideInInspector] public VoxelWorld voxel;

        public FreeFly freeFly;
    }
    [Serializable]
    public class LootContext : UseContext
    {
        [HideInInspector] public Vector3 targetPoint;
        [HideInInspector] public Vector3 sourcePoint;

        public Loot loot;
        public ExamplePlayer player;
    }
    [Serializable]
    public class NPCContext : UseContext
    {
        [HideInInspector] public Vector3 targetPoint;
        [HideInInspector] public Vector3 sourcePoint;
        public NPC npc;
        public Inventory inventory;
    }
}
