/*
 * Keeps the live WorldObject map and the persisted WorldData in step, and saves through an async
 * data provider. The three-argument Init must run first. It registers the manager, hooks variable
 * storage saving and maps scene WorldObjects by id. It then seeds the id generator above every
 * known id and either loads saved objects or builds a new world. Every object it creates or
 * matches on load subscribes to OnStateChanged. The handler merges non-null fields into the saved
 * record, removes destroyed objects and saves when a change is marked important. Clients reach
 * create and remove through Mirror commands.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System;
using System.Linq;
using alrilix.networking;
using alrilix.bootstrap;
using Unity.Mathematics;
using System.Collections.ObjectModel;

namespace alrilix.core
{
    public class WorldSaver : NetworkBehaviour , IWorldManager
    {
        public static IWorldManager instance;

        private WorldData worldData;
        private AsyncDataProvider<WorldData> worldDataProvider;
        private IDGenerator generator;
        private Dictionary<int, WorldObject> WorldObjectsMap;
        /// <summary>
        /// A read-only wrapper over WorldObjectsMap itself, so it reflects later additions and
        /// removals.
        /// </summary>
        public ReadOnlyDictionary<int, WorldObject> WorldObjects;

        private WODispatcherManager wocreator;

        private VariableStorage variableStorage;
        
        private TerrainWorld terrainWorld;
        public WorldData wd => worldData;

        public void Init()
        {
            IWorldManager.instance = this;
        }
        public void Init(WorldData initialWorldData, InitialData initialData, AsyncDataProvider<WorldData> worldDataProvider)
        {
            IWorldManager.instance = this;
            this.worldDataProvider = worldDataProvider;
            worldData = initialWorldData;
            wocreator = new WODispatcherManager();

            variableStorage = GetComponent<VariableStorage>();
            variableStorage.Init(worldData);
            variableStorage.OnDataChanged += VariableStorageChanged;

            // ToDictionary throws if two scene objects share an id.
            WorldObjectsMap = FindObjectsByType<WorldObject>(FindObjectsSortMode.None).ToDictionary(wo => wo.GetId());
            WorldObjects = new ReadOnlyDictionary<int, WorldObject>(WorldObjectsMap);

            // Starting from the highest known id means new ids never collide: scene ids up to 7
            // and saved ids up to 12 give a seed of 12, so the first new id is 13.
            int maxNetworkId = WorldObjectsMap.Any() ? WorldObjectsMap.Keys.Max() : 0;
            int maxDataId = worldData.worldObjects.Any() ? worldData.worldObjects.Keys.Max() : 0;
            int maxId = math.max(maxNetworkId, maxDataId);

            generator = new IDGenerator(maxId);

            wocreator.AddDecorator<ServerWODispatcherDecorator>();
            // A copy is passed because Create adds to worldData.worldObjects during the loop, and
            // enumerating that same dictionary while it grows would throw.
            if (worldData.worldObjects.Any())
                LoadGame(new Dictionary<int, WorldObjectData>(worldData.worldObjects));
            else
                CreateWorld();

            Debug.Log("World is init");
        }

        public void LoadGame(Dictionary<int, WorldObjectData> loadedWorldObjects)
        {
            // Begins with every scene object; matched ones are removed, so the leftovers are scene
            // objects that have no saved record.
            var tempMap = new Dictionary<int, WorldObject>(WorldObjectsMap);

            foreach (var kv in loadedWorldObjects)
            {
                int id = kv.Key;
                WorldObjectData data = kv.Value;

                if (WorldObjects.TryGetValue(id, out var existingWO))
                {
                    data.id = existingWO.GetId();
                    existingWO.Init(data);
                    existingWO.OnStateChanged += WorldObjectStateChangedHandler;

                    tempMap.Remove(id);
                }
                else
                {
                    Create(id, data);
                }
            }

            foreach (var kv in tempMap)
            {
                // These get a bare Exist snapshot. With no position they keep their scene
                // placement, but with no rotation they reset to identity.
                kv.Value.Init(new WorldObjectData { id = kv.Value.GetId(), CurrentState = WorldObjectData.State.Exist });
                kv.Value.OnStateChanged += WorldObjectStateChangedHandler;
            }
        }

        public T FindWithKey<T>(string key) where T : Component
        {
            // A linear scan that takes the first object with the key in dictionary order and
            // returns its component T, or null if that object lacks it.
            WorldObject result = WorldObjectsMap.Where(w => w.Value.GetKey() == key).Select(w => w.Value).FirstOrDefault();

            if (result != null)
            {
                return result.GetComponent<T>();
            }

            Debug.LogWarning($"No find object with key{key}");

            return null;
        }

        private async void WorldObjectStateChangedHandler(int id, WorldObjectData newObjectData)
        {
            // CurrentState is always overwritten, while the other fields replace the saved value
            // only when the incoming one is non-null. An unknown id stores the incoming record as
            // it is.
            if (worldData.worldObjects.ContainsKey(id))
            {
                WorldObjectData wod = worldData.worldObjects[id];

                wod.id = id;
                wod.CurrentState = newObjectData.CurrentState;
                if (newObjectData.position.HasValue)
                {
                    wod.position = newObjectData.position;
                }
                if (newObjectData.iteration.HasValue)
                {
                    wod.iteration = newObjectData.iteration;
                }
                if(newObjectData.View != null)
                {
                    wod.View = newObjectData.View;
                }
                if(newObjectData.FSM != null)
                {
                    wod.FSM = newObjectData.FSM;
                }
                if(newObjectData.VoxelModifications != null)
                {
                    wod.VoxelModifications = newObjectData.VoxelModifications;
                }
                if(newObjectData.inventoryData != null)
                {
                    wod.inventoryData = newObjectData.inventoryData;
                }
                worldData.worldObjects[id] = wod;
            }
            else
            {
                worldData.worldObjects.Add(id, newObjectData);
            }

            // On the server a destroyed object leaves the provider, the saved data and the map at
            // once; elsewhere, removal goes through Remove and its command.
            if (isServer && worldData.worldObjects[id].CurrentState == WorldObjectData.State.Destroyed)
            {
                wocreator.provider.Remove(WorldObjectsMap[id].gameObject);
                worldData.worldObjects.Remove(id);
                WorldObjectsMap.Remove(id);
            }
            else if (worldData.worldObjects[id].CurrentState == WorldObjectData.State.Destroyed)
            {
                Remove(id);
            }
            // Only changes flagged important, such as Terminate's, trigger a save here.
            if (newObjectData.important)
                await worldDataProvider.PostAsync(worldData);
        }

        private void CreateWorld()
        {
            // A new world gets two fixed objects, then one blueprint instance at every
            // spawn-point-tagged object.
            Create(new WorldObjectData { Key = "352008b7e456e504881733559cb2a2f6" });
            Create(new WorldObjectData { Key = "f1aebab102d29f74e90c5597222b5a1a" });

            terrainWorld = FindFirstObjectByType<TerrainWorld>();
            Vector3 pointPos = GameObject.FindGameObjectWithTag("spawn-point").transform.position + Vector3.right * 10f;

            foreach (var tr in GameObject.FindGameObjectsWithTag("spawn-point").ToList())
            {
                Create(WorldCMS.Instance.GetBlueprint("38c7f26e8362b7843b2bfbb82314bb2b"), tr.transform.position);
            }
        }

        public void Create(WorldObjectData data)
        {
            if (isServer)
            {
                // The server assigns a fresh id and starts a save without awaiting it. A client
                // instead sends the data by command, and the server then runs this same branch.
                Create(generator.GetUniqueId(), data);
                worldDataProvider.PostAsync(worldData);
            }
            else
            {
                CmdRequestCreate(data);
            }
        }

        public void Remove(int id)
        {
            if (isServer) 
            {
                RemoveFromServer(id);
            }
            else
            {
                CmdRequestRemove(id);
            }
        }

        [Command(requiresAuthority = false)]
        private void CmdRequestCreate(WorldObjectData data)
        {
            Create(data);
        }

        [Command(requiresAuthority = false)]
        private void CmdRequestRemove(int id, NetworkConnectionToClient sender = null)
        {
            // A client may remove only objects owned by its own connection.
            if (WorldObjectsMap.TryGetValue(id, out var wo) && wo.netIdentity.connectionToClient == sender)
                Remove(id);
        }

        [Server]
        public void SpawnPlayer(NetworkConnectionToClient conn)
        {
            Vector3 position = GameObject.FindGameObjectWithTag("spawn-point").transform.position;

            WorldObject saved = FindWithKey<WorldObject>("a39ec9fe6637dc046b8a87e795dffbd4");
            // A saved player object with this key is reused while no client owns it; otherwise a
            // new one is created at the first spawn point. FindWithKey checks only the first
            // match.
            GameObject player = saved != null && saved.netIdentity.connectionToClient == null ? saved.gameObject : Create(generator.GetUniqueId(), new WorldObjectData { Key = "a39ec9fe6637dc046b8a87e795dffbd4", position = position });
            NetworkServer.AddPlayerForConnection(conn, player);
            
        }


        [Server]
        private GameObject Create(int id, WorldObjectData data)
        {
            // WorldObjectsMap.Add throws if the id is already mapped. The saved record is added
            // only when absent, so on load the existing record is kept.
            WorldObject wo = wocreator.provider.Create<WorldObject>(id, data);
            WorldObjectsMap.Add(id, wo);
            wo.OnStateChanged += WorldObjectStateChangedHandler;

            if (worldData.worldObjects.ContainsKey(id) == false)
            {
                worldData.worldObjects.Add(id, data);
            }

            if(wo.TryGetComponent<ITerrainObserver>(out var obs))
            {
                // The TerrainWorld is looked up once on first need and cached for later observers.
                obs.Init(terrainWorld ?? (terrainWorld = FindFirstObjectByType<TerrainWorld>()));
            }

            return wo.gameObject;
        }
        private List<GameObject> Create(WorldObjectBlueprint blueprint, Vector3 position)
        {
            List<WorldObjectData> wods = blueprint.GetBlueprint(position, generator);
            List<GameObject> res = new List<GameObject>();

            foreach (WorldObjectData wod in wods)
            {
                // Ids were already drawn from the generator inside GetBlueprint, so they are used
                // here as given.
                res.Add(Create(wod.id, wod));
            }
            return res;
        }

        [Server]
        private void RemoveFromServer(int id)
        {
            wocreator.provider.Remove(WorldObjectsMap[id].gameObject);

            worldData.worldObjects.Remove(id);
            WorldObjectsMap.Remove(id);
        }
        private async void VariableStorageChanged(VariableStorageData variableStorageData)
        {
            // Any variable storage change saves the whole world data.
            worldData.variableStorageData = variableStorageData;

            await worldDataProvider.PostAsync(worldData);

            Debug.Log("Variable storage saved");
        }
        private void OnDestroy()
        {
            generator?.Destroy();
        }
    }
}
