// Stand-in for Mirror's NetworkBehaviour, NetworkIdentity and attributes (not Mirror's code).
using System;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; public int channel; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkIdentity identity;

        public NetworkBehaviour() { NetworkLoop.Ensure(); }

        public NetworkIdentity netIdentity
        {
            get
            {
                if (identity == null)
                {
                    identity = GetComponentInParent<NetworkIdentity>(true);
                    if (identity == null) identity = gameObject.AddComponent<NetworkIdentity>();
                }
                return identity;
            }
        }
        public uint netId => netIdentity.netId;
        public bool isServer => netIdentity.isServer;
        public bool isClient => netIdentity.isClient;
        public bool isLocalPlayer => netIdentity.isLocalPlayer;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        /// <summary>
        /// Always true in this stub. In Mirror the base method returns false, and a weaved class
        /// overrides it to return true.
        /// </summary>
        public virtual bool Weaved() => true;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [field: NonSerialized] public uint netId { get; internal set; }
        [field: NonSerialized] public bool isServer { get; internal set; }
        [field: NonSerialized] public bool isClient { get; internal set; }
        [field: NonSerialized] public bool isLocalPlayer { get; internal set; }
        [field: NonSerialized] public NetworkConnectionToClient connectionToClient { get; internal set; }
        [NonSerialized] internal bool sceneObject, localPlayerStarted;

        internal NetworkBehaviour[] Behaviours => GetComponentsInChildren<NetworkBehaviour>(true);

        internal static NetworkIdentity Of(GameObject go)
        {
            var id = go.GetComponent<NetworkIdentity>();
            return id != null ? id : go.AddComponent<NetworkIdentity>();
        }

        internal void Each(Action<NetworkBehaviour> call)
        {
            foreach (var nb in Behaviours) NetworkLoop.Safe(() => call(nb));
        }

        private void OnDestroy() => NetworkServer.Unspawn(this);

        public override string ToString() => $"NetworkIdentity({name}, netId {netId})";
    }
}
