/*
 * Holds dialogue variables in three typed dictionaries (float, bool, string) inside a
 * VariableStorageData object, and serves them to Yarn Spinner through the VariableStorageBehaviour
 * overrides. Init takes that data object from WorldData and sets the static instance, so it should
 * run before dialogue uses the storage. Each SetValue raises OnDataChanged with the whole data
 * object first. It then calls any callbacks registered for that variable name through Subscribe,
 * passing the new value boxed as object.
 */
using UnityEngine;
using Yarn.Unity;
using System;
using System.Collections.Generic;

namespace alrilix.core
{
    public class VariableStorage : VariableStorageBehaviour
    {
        /// <summary>
        /// Assigned only in Init, so the component that called Init most recently is the one
        /// reachable here.
        /// </summary>
        public static VariableStorage instance;
        public event Action<VariableStorageData> OnDataChanged;

        VariableStorageData data = new VariableStorageData();
        private List<string> levelsComplited;
        /// <summary>
        /// Per-name subscriber delegates. A key stays mapped even after its last callback is
        /// removed, so the stored delegate can be null, which is why the invocations use ?.
        /// </summary>
        private Dictionary<string, Action<object>> OnValueChangedMap = new Dictionary<string, Action<object>>();

        public void Init(WorldData worldData)
        {
            instance = this;
            // If the world has no saved variable data, a new empty object is used here but not
            // stored back into worldData.
            data = worldData.variableStorageData ?? new VariableStorageData();
        }
        /// <summary>
        /// Empties the dictionaries in place and raises OnDataChanged once; per-name subscribers
        /// are not notified of the removed values.
        /// </summary>
        public override void Clear()
        {
            data.floatValues.Clear();
            data.boolValues.Clear();
            data.stringValues.Clear();
            OnDataChanged?.Invoke(data);
        }

        public override bool Contains(string variableName)
        {
            Debug.Log("contains? "+ variableName);
            return data.floatValues.ContainsKey(variableName) ||
               data.boolValues.ContainsKey(variableName) ||
               data.stringValues.ContainsKey(variableName);
        }

        public override (Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools) GetAllVariables()
        {
            // Returns copies so callers can change them without touching the stored data.
            return (new Dictionary<string, float>(data.floatValues),
                new Dictionary<string, string>(data.stringValues),
                new Dictionary<string, bool>(data.boolValues));
        }

        /// <summary>
        /// Floats are applied first, then strings, then bools. Each SetValue raises OnDataChanged,
        /// so restoring 10 variables with clear set raises it 11 times.
        /// </summary>
        public override void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true)
        {
            if (clear)
            {
                Clear();
            }
            if (floats != null)
            {
                foreach (var pair in floats)
                {
                    SetValue(pair.Key, pair.Value);
                }
            }
            if (strings != null)
            {
                foreach (var pair in strings)
                {
                    SetValue(pair.Key, pair.Value);
                }
            }
            if (bools != null)
            {
                foreach (var pair in bools)
                {
                    SetValue(pair.Key, pair.Value);
                }
            }
        }

        public override void SetValue(string variableName, string stringValue)
        {
            if (data.stringValues.ContainsKey(variableName))
            {
                data.stringValues[variableName] = stringValue;
            }
            else
            {
                data.stringValues.Add(variableName, stringValue);
            }
            // Whole-data listeners are notified before the per-variable callback runs.
            OnDataChanged?.Invoke(data);

            if (OnValueChangedMap.TryGetValue(variableName, out var callback))
            {
                callback?.Invoke(stringValue);
            }

        }

        public void Subscribe(string key, Action<object> callback)
        {
            // Several callbacks on one key combine into a multicast delegate. Subscribing the same
            // callback twice makes it fire twice per change.
            if (OnValueChangedMap.ContainsKey(key))
            {
                OnValueChangedMap[key] += callback;
            }
            else
            {
                OnValueChangedMap[key] = callback;
            }
        }
        public void Unsubscribe(string key, Action<object> callback)
        {
            if (OnValueChangedMap.ContainsKey(key))
            {
                // Removing the last callback leaves the key mapped to null instead of deleting it.
                OnValueChangedMap[key] -= callback;
            }
        }
        public override void SetValue(string variableName, float floatValue)
        {
            if (data.floatValues.ContainsKey(variableName))
            {
                data.floatValues[variableName] = floatValue;
            }
            else
            {
                data.floatValues.Add(variableName, floatValue);
            }
            OnDataChanged?.Invoke(data);

            if (OnValueChangedMap.TryGetValue(variableName, out var callback))
            {
                callback?.Invoke(floatValue);
            }
        }

        public override void SetValue(string variableName, bool boolValue)
        {
            if (data.boolValues.ContainsKey(variableName))
            {
                data.boolValues[variableName] = boolValue;
            }
            else
            {
                data.boolValues.Add(variableName, boolValue);
            }
            OnDataChanged?.Invoke(data);

            if (OnValueChangedMap.ContainsKey(variableName)) {
                OnValueChangedMap[variableName]?.Invoke(boolValue);
            }

        }

        /// <summary>
        /// Looks in strings, then floats, then bools, and casts the first hit to T. The value is
        /// boxed, so T must be its exact stored type or object: a float 3 read with T as int throws
        /// InvalidCastException.
        /// </summary>
        public override bool TryGetValue<T>(string variableName, out T result)
        {
            object objectResult = null;
            if (data.stringValues.TryGetValue(variableName, out var sResult))
            {
                objectResult = sResult;
                result = (T)objectResult;
                return true;
            }
            else if (data.floatValues.TryGetValue(variableName, out var fResult))
            {
                objectResult = fResult;
                result = (T)objectResult;
                return true;
            }
            else if (data.boolValues.TryGetValue(variableName, out var bResult))
            {
                objectResult = bResult;
                result = (T)objectResult;
                return true;
            }
            // Not found in any dictionary: result is default(T), for example 0 or null, and false
            // is returned.
            result = default(T);
            return false;
        }
    }
}
