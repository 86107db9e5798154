// Stand-in for Mirror's NetworkManager and Transport, host mode in one process (not Mirror's code).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mirror
{
    public abstract class Transport : MonoBehaviour
    {
        static Transport current;
        public static Transport active { get => current; set { NetworkLoop.Ensure(); current = value; } }
        internal static void ClearActive() => current = null;

        public Action OnClientConnected;
        public Action<ArraySegment<byte>, int> OnClientDataReceived;
        public Action OnClientDisconnected;
        public Action<int, string> OnServerConnectedWithAddress;
        public Action<int, ArraySegment<byte>, int> OnServerDataReceived;
        public Action<int> OnServerDisconnected;

        public abstract bool Available();
        public abstract bool ClientConnected();
        public abstract void ClientConnect(string address);
        public abstract void ClientSend(ArraySegment<byte> segment, int channelId = 0);
        public abstract void ClientDisconnect();
        public abstract Uri ServerUri();
        public abstract bool ServerActive();
        public abstract void ServerStart();
        public abstract void ServerSend(int connectionId, ArraySegment<byte> segment, int channelId = 0);
        public abstract void ServerDisconnect(int connectionId);
        public abstract string ServerGetClientAddress(int connectionId);
        public abstract void ServerStop();
        public abstract int GetMaxPacketSize(int channelId = 0);
        public abstract void Shutdown();
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        internal static void ClearSingleton() => singleton = null;

        public string networkAddress = "localhost";
        public Transport transport;

        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;
        static bool IsHost => NetworkServer.localConnection != null;

        /// <summary>
        /// Each manager's Awake takes over singleton here with no duplicate check. Mirror's
        /// manager, when set to persist across scenes, destroys a second manager instead.
        /// </summary>
        public virtual void Awake()
        {
            NetworkLoop.Ensure();
            singleton = this;
            Application.quitting -= StopOnQuit;
            Application.quitting += StopOnQuit;
        }

        protected virtual void OnDestroy()
        {
            if (singleton == this) singleton = null;
        }

        static void StopOnQuit()
        {
            if (singleton != null && singleton.isNetworkActive) singleton.StopHost();
        }

        Transport UseTransport()
        {
            if (transport != null) Transport.active = transport;
            var t = Transport.active;
            if (t == null) throw new InvalidOperationException("NetworkManager: no transport (set NetworkManager.transport or Transport.active)");
            t.OnServerConnectedWithAddress = ServerConnected;
            t.OnServerDataReceived = ServerData;
            t.OnServerDisconnected = ServerDisconnected;
            t.OnClientConnected = ClientConnected;
            t.OnClientDataReceived = ClientData;
            t.OnClientDisconnected = ClientDisconnected;
            return t;
        }

        static List<NetworkIdentity> SceneIdentities()
        {
            var list = new List<NetworkIdentity>();
            foreach (var nb in Object.FindObjectsByType<NetworkBehaviour>(FindObjectsSortMode.None))
            {
                var id = nb.netIdentity;
                if (!list.Contains(id)) list.Add(id);
            }
            return list;
        }

        public void StartHost()
        {
            if (isNetworkActive) { Debug.LogWarning("NetworkManager.StartHost: already active"); return; }
            UseTransport().ServerStart();
            NetworkServer.active = true;
            NetworkLoop.Safe(OnStartServer);
            var scene = SceneIdentities();
            foreach (var id in scene.Where(i => !i.isServer)) NetworkServer.SpawnIdentity(id, true);
            NetworkLoop.Safe(OnStartHost);
            var local = new NetworkConnectionToClient(0, "localhost");
            NetworkServer.localConnection = local;
            NetworkServer.connections[0] = local;
            NetworkClient.active = true;
            NetworkClient.isConnected = true;
            NetworkLoop.Safe(OnStartClient);
            foreach (var id in scene) NetworkClient.StartIdentity(id);
            NetworkLoop.NextFrameLate(() =>
            {
                if (NetworkServer.active && NetworkServer.localConnection == local) OnServerAddPlayer(local);
            });
        }

        public void StartClient()
        {
            if (isNetworkActive) { Debug.LogWarning("NetworkManager.StartClient: already active"); return; }
            var t = UseTransport();
            NetworkClient.active = true;
            try { t.ClientConnect(networkAddress); }
            catch { NetworkClient.Clear(); throw; }
        }

        public void StopHost()
        {
            if (NetworkServer.active && IsHost) NetworkLoop.Safe(OnStopHost);
            StopClient();
            StopServer();
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            foreach (var id in NetworkClient.spawned.Values.ToList())
            {
                id.Each(nb => nb.OnStopClient());
                id.isClient = false;
                id.localPlayerStarted = false;
                if (!id.isServer) id.netId = 0;
            }
            NetworkLoop.Safe(OnStopClient);
            bool remote = !IsHost;
            NetworkClient.Clear();
            if (remote) Transport.active?.ClientDisconnect();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            if (NetworkClient.active && IsHost) StopClient();
            var ids = NetworkServer.spawned.Values.ToList();
            foreach (var id in ids) id.Each(nb => nb.OnStopServer());
            NetworkLoop.Safe(OnStopServer);
            NetworkServer.Clear();
            Transport.active?.ServerStop();
            foreach (var id in ids)
            {
                if (id == null) continue;
                id.isServer = false;
                id.isLocalPlayer = false;
                id.connectionToClient = null;
                id.netId = 0;
                if (!id.sceneObject) Destroy(id.gameObject);
            }
        }

        void ServerConnected(int connectionId, string address)
        {
            if (!NetworkServer.active) return;
            NetworkServer.connections[connectionId] = new NetworkConnectionToClient(connectionId, address);
        }

        void ServerDisconnected(int connectionId)
        {
            if (!NetworkServer.active || !NetworkServer.connections.TryGetValue(connectionId, out var conn)) return;
            NetworkServer.connections.Remove(connectionId);
            if (conn.identity != null) NetworkServer.Destroy(conn.identity.gameObject);
        }

        /// <summary>
        /// Every incoming server message is only logged and dropped here, because this stub has no
        /// message handlers. Mirror unpacks each message and dispatches it to the handler
        /// registered for its type.
        /// </summary>
        void ServerData(int connectionId, ArraySegment<byte> data, int channel)
        {
            if (NetworkServer.active)
                Debug.LogWarning($"NetworkServer: no message handlers in this stand-in, {data.Count} bytes from connection {connectionId} (channel {channel}) dropped");
        }

        void ClientConnected()
        {
            if (!NetworkClient.active || NetworkClient.isConnected) return;
            NetworkClient.isConnected = true;
            NetworkLoop.Safe(OnStartClient);
            foreach (var id in SceneIdentities()) NetworkClient.StartIdentity(id);
        }

        void ClientDisconnected()
        {
            if (NetworkClient.active && !IsHost) StopClient();
        }

        /// <summary>
        /// Client data is likewise dropped with a warning, where Mirror would dispatch it to
        /// registered handlers.
        /// </summary>
        void ClientData(ArraySegment<byte> data, int channel)
        {
            if (NetworkClient.active)
                Debug.LogWarning($"NetworkClient: no message handlers in this stand-in, {data.Count} bytes (channel {channel}) dropped");
        }

        /// <summary>
        /// The default here only logs a warning. Mirror's default instantiates playerPrefab at a
        /// start position and passes it to NetworkServer.AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) =>
            Debug.LogWarning($"NetworkManager.OnServerAddPlayer({conn}): not overridden, no player created");
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
    }
}
