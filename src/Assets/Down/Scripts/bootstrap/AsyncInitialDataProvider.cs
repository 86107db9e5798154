/*
 * Persists the bootstrap InitialData as indented JSON in a file under Unity's persistent data
 * path, and keeps the last written or read instance in memory. PostAsync writes the file and then
 * caches the object. ReadAsync returns the cache first, then tries the file, and substitutes a
 * fresh default when the file is absent, unparsable or holds JSON null. Errors are logged, not
 * thrown, so ReadAsync always yields an object.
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
    /// Provider for Initial Data Asynchronous data
    /// </summary>
    public class AsyncInitialDataProvider : AsyncDataProvider<InitialData>
    {
        private readonly string fileName = "initial.json";
        private InitialData lastInitialData;
        private string FilePath => Path.Combine(Application.persistentDataPath, fileName);

        public override async UniTask PostAsync(InitialData data)
        {
            try
            {
                string json = JsonConvert.SerializeObject(data, Formatting.Indented);
                File.WriteAllText(FilePath, json);
                // The cache changes only after the write succeeds, so a failed save keeps the
                // previous in-memory value.
                lastInitialData = data;
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to save initial data: " + ex.Message);
            }
        }

        public override async UniTask<InitialData> ReadAsync()
        {
            // Once a value is cached, later edits to the file are not seen by this instance.
            if (lastInitialData != null)
            {
                return lastInitialData;
            }

            if (!File.Exists(FilePath))
            {
                lastInitialData = GetDefault();
                return lastInitialData;
            }

            try
            {
                // A file containing just null deserializes to null, which the ?? replaces with the
                // default.
                InitialData wd = JsonConvert.DeserializeObject<InitialData>(File.ReadAllText(FilePath)) ?? GetDefault();
                lastInitialData = wd;
                return wd;
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to read initial data: " + ex.Message);
                lastInitialData = GetDefault();
                return lastInitialData;
            }
        }

        protected override InitialData GetDefault()
        {
            return new InitialData();
        }
    }
}
