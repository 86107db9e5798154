// Stand-in for Mirror's NetworkServer, NetworkClient and connections, host mode in one process (not Mirror's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public readonly string address;
        public NetworkIdentity identity { get; internal set; }
        protected NetworkConnection(int connectionId, string address) { this.connectionId = connectionId; this.address = address; }
        public override string ToString() => $"connection({connectionId}, {address})";
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId, string address) : base(connectionId, address) { }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static NetworkConnectionToClient localConnection { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint nextNetId = 1;

        internal static uint NextNetId() => nextNetId++;

        public static void Spawn(GameObject obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (!active) { Debug.LogError($"NetworkServer.Spawn({obj.name}): the server is not active"); return; }
            // An object without a NetworkIdentity gets one added here. Mirror instead logs an
            // error and does not spawn the object.
            var id = NetworkIdentity.Of(obj);
            if (id.isServer) { Debug.LogWarning($"NetworkServer.Spawn({obj.name}): already spawned"); return; }
            SpawnIdentity(id, false);
            if (NetworkClient.active) NetworkLoop.NextFrame(() => NetworkClient.StartIdentity(id));
        }

        internal static void SpawnIdentity(NetworkIdentity id, bool sceneObject)
        {
            NetworkLoop.Ensure();
            if (id.netId == 0) id.netId = NextNetId();
            id.isServer = true;
            id.sceneObject = sceneObject;
            spawned[id.netId] = id;
            id.Each(nb => nb.OnStartServer());
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            var id = obj.GetComponent<NetworkIdentity>();
            if (id != null) Unspawn(id);
            Object.Destroy(obj);
        }

        internal static void Unspawn(NetworkIdentity id)
        {
            if (id.isClient)
            {
                id.Each(nb => nb.OnStopClient());
                id.isClient = false;
                NetworkClient.spawned.Remove(id.netId);
            }
            if (id.isServer)
            {
                id.Each(nb => nb.OnStopServer());
                id.isServer = false;
                spawned.Remove(id.netId);
            }
            id.isLocalPlayer = false;
            if (id.connectionToClient != null && id.connectionToClient.identity == id) id.connectionToClient.identity = null;
            id.connectionToClient = null;
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            if (conn == null) throw new ArgumentNullException(nameof(conn));
            if (player == null) throw new ArgumentNullException(nameof(player));
            if (!active) { Debug.LogError("NetworkServer.AddPlayerForConnection: the server is not active"); return false; }
            // As in Spawn, a missing NetworkIdentity is added rather than rejected. Mirror logs an
            // error and returns false.
            var id = NetworkIdentity.Of(player);
            if (conn.identity != null && conn.identity != id) { Debug.LogWarning($"AddPlayerForConnection: {conn} already has a player"); return false; }
            if (!id.isServer) Spawn(player);
            conn.identity = id;
            id.connectionToClient = conn;
            if (conn == localConnection)
            {
                id.isLocalPlayer = true;
                NetworkLoop.NextFrame(() => NetworkClient.StartLocalPlayer(id));
            }
            return true;
        }

        internal static void Clear()
        {
            active = false;
            localConnection = null;
            connections.Clear();
            spawned.Clear();
            nextNetId = 1;
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        internal static void StartIdentity(NetworkIdentity id)
        {
            if (id == null || id.isClient || !active) return;
            if (id.netId == 0) id.netId = NetworkServer.NextNetId();
            id.isClient = true;
            spawned[id.netId] = id;
            id.Each(nb => nb.OnStartClient());
        }

        internal static void StartLocalPlayer(NetworkIdentity id)
        {
            if (id == null || !id.isLocalPlayer || id.localPlayerStarted || !active) return;
            StartIdentity(id);
            id.localPlayerStarted = true;
            id.Each(nb => nb.OnStartLocalPlayer());
        }

        internal static void Clear() { active = false; isConnected = false; spawned.Clear(); }
    }

    // Frame hooks of the stand-in: work deferred to the next frame and the per-frame SyncVar hook check.
    internal static class NetworkLoop
    {
        static bool hooked;
        static List<Action> nextFrame = new List<Action>();
        static readonly List<(int frame, Action act)> lateQueue = new List<(int, Action)>();
        static readonly Dictionary<NetworkBehaviour, object[]> seen = new Dictionary<NetworkBehaviour, object[]>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<Type, SyncVarField[]> fieldCache = new Dictionary<Type, SyncVarField[]>();

        sealed class SyncVarField { public FieldInfo field; public MethodInfo hook; public object empty; }

        static NetworkLoop() { Engine.Resetting += Reset; }

        internal static void Ensure()
        {
            if (hooked) return;
            hooked = true;
            Engine.FrameStarted += FrameStarted;
            Engine.LateUpdated += LateUpdated;
        }

        internal static void NextFrame(Action act) { Ensure(); nextFrame.Add(act); }

        internal static void NextFrameLate(Action act) { Ensure(); lateQueue.Add((Time.frameCount, act)); }

        internal static void Safe(Action act)
        {
            try { act(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        static void FrameStarted()
        {
            var now = nextFrame;
            nextFrame = new List<Action>();
            foreach (var act in now) Safe(act);
        }

        static void LateUpdated()
        {
            for (int i = 0; i < lateQueue.Count; i++)
            {
                if (lateQueue[i].frame >= Time.frameCount) continue;
                var act = lateQueue[i].act;
                lateQueue.RemoveAt(i--);
                Safe(act);
            }
            CheckSyncVars();
        }

        /// <summary>
        /// SyncVar hooks fire from this once-per-frame poll, not on assignment as in Mirror's host
        /// mode. Several changes within one frame give one hook call with the first old value and
        /// the last new value, and a value changed and restored within a frame fires no hook. On a
        /// behaviour's first check, the old value is the field type's default.
        /// </summary>
        static void CheckSyncVars()
        {
            var live = Object.FindObjectsByType<NetworkBehaviour>(FindObjectsSortMode.None);
            foreach (var nb in live)
            {
                var vars = FieldsOf(nb.GetType());
                if (vars.Length == 0) continue;
                bool first = !seen.TryGetValue(nb, out var last);
                if (first) seen[nb] = last = new object[vars.Length];
                for (int i = 0; i < vars.Length; i++)
                {
                    object now = vars[i].field.GetValue(nb);
                    object old = first ? vars[i].empty : last[i];
                    last[i] = now;
                    if (Same(old, now) || vars[i].hook == null) continue;
                    var hook = vars[i].hook;
                    Safe(() => hook.Invoke(nb, new[] { old, now }));
                }
            }
            if (seen.Count > live.Length)
                foreach (var gone in seen.Keys.Where(k => k == null).ToList()) seen.Remove(gone);
        }

        static bool Same(object a, object b) =>
            a is Object || b is Object ? ReferenceEquals(a, b) : Equals(a, b);

        static SyncVarField[] FieldsOf(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType) chain.Insert(0, t);
            var list = new List<SyncVarField>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var t in chain)
                foreach (var f in t.GetFields(all))
                {
                    var attr = f.GetCustomAttribute<SyncVarAttribute>();
                    if (attr == null) continue;
                    var entry = new SyncVarField { field = f, empty = f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null };
                    if (!string.IsNullOrEmpty(attr.hook))
                    {
                        for (var h = type; h != null && entry.hook == null; h = h.BaseType)
                            entry.hook = h.GetMethods(all).FirstOrDefault(m => m.Name == attr.hook && m.GetParameters().Length == 2);
                        if (entry.hook == null) Debug.LogError($"SyncVar {type.Name}.{f.Name}: hook method {attr.hook}(old, new) not found");
                    }
                    list.Add(entry);
                }
            return fieldCache[type] = list.ToArray();
        }

        static void Reset()
        {
            NetworkServer.Clear();
            NetworkClient.Clear();
            NetworkManager.ClearSingleton();
            Transport.ClearActive();
            nextFrame.Clear();
            lateQueue.Clear();
            seen.Clear();
            if (hooked)
            {
                hooked = false;
                Engine.FrameStarted -= FrameStarted;
                Engine.LateUpdated -= LateUpdated;
            }
        }
    }
}
