/*
 * Keeps a registry of world objects by id and a per-type table of methods marked with
 * RPCMethodAttribute, then uses reflection to dispatch a named call with an argument array to the
 * matching method on the registered object. Init must run first so the static instance is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using alrilix.core;
using UnityEngine;

namespace alrilix.networking {

    public class RPCManager:MonoBehaviour {
        public static RPCManager instance;
        private Dictionary<int,WorldObject> registeredObjects=new Dictionary<int,WorldObject>();
        private Dictionary<(Type,string),MethodInfo> rpcMethods=new Dictionary<(Type,string),MethodInfo>();
        public void Init () {
            instance=this;
        }
        public void RegisterObject (WorldObject obj) {
            registeredObjects[obj.GetId()] = obj;
            RegisterRPCMethods(obj);
        }
          public void UnregisterObject (WorldObject obj) {
            registeredObjects.Remove(obj.GetId());
        }
        
        /// <summary>
        /// Methods are keyed by the runtime type plus the attribute's MethodName, or the method's
        /// own name when that is null; a later method with the same key replaces the earlier one.
        /// </summary>
        public void RegisterRPCMethods (object target) {
            Type type = target.GetType();
            foreach (var method in type.GetMethods(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance)) {
                var attribute=method.GetCustomAttribute<RPCMethodAttribute>();
                if(attribute!=null){
                    string key=attribute.MethodName??method.Name;
                    rpcMethods[(type,key)]=method;
                    Debug.Log("RPC Method Registered: "+key);
                }
            }
        }
        public void CallRPC (int objectId, string methodName, object[] parameters) {
            if (registeredObjects.TryGetValue(objectId, out WorldObject obj)) {
                // The lookup uses the object's runtime type, matching the key stored at
                // registration.
                if(rpcMethods.TryGetValue((obj.GetType(),methodName),out MethodInfo method)){
                    method.Invoke(obj,parameters);
                }else {
                    UnityEngine.Debug.LogError($"RPC Method {methodName} not found!");
                }
            } else {
                UnityEngine.Debug.LogError($"Object with ID {objectId} not found!");
            }
        }
    }
}
