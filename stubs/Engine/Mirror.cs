// Stand-in for the Mirror networking library in host mode, one process: the server's world is the only one,
// so commands and client RPCs run where they are called and SyncVars need no syncing.
using System;
using UnityEngine;

namespace Mirror
{
    public class SyncVarAttribute : Attribute { }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer { get; set; }
    }

    public static class NetworkServer
    {
        public static bool active;
        /// <summary>
        /// Empty here; Mirror spawns it on clients.
        /// </summary>
        public static void Spawn(GameObject obj) { }
        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);
    }
}
