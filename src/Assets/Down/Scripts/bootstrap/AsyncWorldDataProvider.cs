/*
 * Stores WorldData as JSON in world.json under the persistent data path, using the shared
 * JSONSettings.fsmStates settings for both writing and reading. Successful writes and missing-file
 * reads fill an in-memory cache, which ReadAsync returns before touching disk. DeleteAsync removes
 * the file and clears that cache, so the next read starts again from disk or the default. Read,
 * write and delete failures are logged, not thrown.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using alrilix.core;
using UnityEngine;

namespace alrilix.bootstrap
{
    /// <summary>
    /// Provider for World Asynchronous data
    /// </summary>
    public class AsyncWorldDataProvider : AsyncDataProvider<WorldData>
    {
        /// <summary>
        /// The leading slash is required because FilePath concatenates the strings instead of using
        /// Path.Combine.
        /// </summary>
        private readonly string filename = "/world.json";
        private WorldData lastData;
        private string FilePath => Application.persistentDataPath + filename;

        public override async UniTask PostAsync(WorldData data)
        {
            try
            {
                string json = JsonConvert.SerializeObject(data, JSONSettings.fsmStates);

                File.WriteAllText(FilePath, json);
                lastData = data;
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to write world data: " + ex.Message);
            }
        }

        public override async UniTask<WorldData> ReadAsync()
        {
            if (lastData != null)
            {
                return lastData;
            }

            if (!File.Exists(FilePath))
            {
                lastData = GetDefault();
                return lastData;
            }

            try
            {
                if (File.Exists(FilePath))
                {
                    // A successful parse is returned without being stored in lastData, so each
                    // call re-reads the file until a write or a missing-file read fills the cache.
                    return JsonConvert.DeserializeObject<WorldData>(
                            File.ReadAllText(FilePath),
                            JSONSettings.fsmStates)
                        ?? new WorldData();
                }
                else
                {
                    var defaultData = new WorldData();
                    string json = JsonConvert.SerializeObject(defaultData,
                        JSONSettings.fsmStates);
                    File.WriteAllText(FilePath, json);
                    return defaultData;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to read world data: {ex.Message}");
                // The error path returns a bare new WorldData rather than GetDefault, and does not
                // cache it.
                return new WorldData();
            }
        }

        /// <summary>
        /// Explicitly creates empty variable storage and an empty int-keyed object map, so a fresh
        /// world has ready containers.
        /// </summary>
        protected override WorldData GetDefault()
        {
            return new WorldData()
            {
                variableStorageData = new VariableStorageData(),
                worldObjects = new System.Collections.Generic.Dictionary<int, WorldObjectData>(),
            };
        }

        public override async UniTask DeleteAsync()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                    Debug.Log($"Файл мира удалён: {FilePath}");
                }
                else
                {
                    Debug.Log($"Файл мира не найден для удаления: {FilePath}");
                }

                // Clearing the cache even when no file existed makes the next ReadAsync go to disk
                // and, finding nothing, return and cache GetDefault.
                lastData = null;
            }
            catch (Exception e)
            {
                Debug.LogError($"Ошибка при удалении world.json: {e.Message}");
            }

            await UniTask.CompletedTask;
        }
    }
}
