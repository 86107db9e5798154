/*
 * Mirror network manager that passes player spawning to the world manager and records in isStarted
 * whether a client or server session is running.
 */
using Mirror;
using alrilix.core;
using UnityEngine;

namespace alrilix.networking {
    public class DachaNetworkManager:NetworkManager {
        /// <summary>
        /// Typed access to Mirror's singleton, which only works when the active manager is this
        /// class.
        /// </summary>
        public static new DachaNetworkManager instance => (DachaNetworkManager)singleton; 
        public bool isStarted=false;
        public override void OnServerAddPlayer (NetworkConnectionToClient conn) {
            IWorldManager.instance.SpawnPlayer(conn);
        }

        public override void OnStartClient () {
            isStarted=true;
        }
        public override void OnStopClient () {
            isStarted=false;
        }
        public override void OnStartServer () {
            isStarted=true;
        }

        public override void OnStopServer () {
            isStarted=false; 
        }
    }
}
