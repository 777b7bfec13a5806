// Stand-in for the Netcode package and its UNET transport: not the package's code. One peer a
// process and no transport: a host is server and client 0; a client has no server to reach, so
// nothing arrives. RPCs run as plain calls, network variables raise their change on this peer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public class NetworkClient
    {
        public ulong ClientId { get; internal set; }
    }

    public class NetworkConfig
    {
        public float SpawnTimeout = 10f;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public NetworkSceneManager SceneManager { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();
        internal readonly List<NetworkObject> spawned = new List<NetworkObject>();

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        // The package keeps the object it lives on across scene loads.
        private void Awake()
        {
            if (Singleton == null) Singleton = this;
            SceneManager = new NetworkSceneManager(this);
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Singleton == this) Singleton = null;
        }

        public bool StartHost()
        {
            var transport = GetComponent<Transports.UNET.UNetTransport>();
            IsServer = IsClient = IsListening = true;
            LocalClientId = transport.ServerClientId;
            Debug.Log($"Host listening on port {transport.ServerListenPort}.");
            ConnectedClients[LocalClientId] = new NetworkClient { ClientId = LocalClientId };
            OnClientConnectedCallback?.Invoke(LocalClientId);
            return true;
        }

        public bool StartClient()
        {
            var transport = GetComponent<Transports.UNET.UNetTransport>();
            IsClient = IsListening = true;
            Debug.Log($"Client connecting to {transport.ConnectAddress}:{transport.ConnectPort}: there is no transport in this stand-in, so no server answers.");
            return true;
        }

        public void DisconnectClient(ulong clientId)
        {
            if (ConnectedClients.Remove(clientId)) OnClientDisconnectCallback?.Invoke(clientId);
        }

        // Ends the session: spawned objects are destroyed.
        public void Shutdown()
        {
            foreach (NetworkObject obj in spawned.ToList()) Destroy(obj.gameObject);
            spawned.Clear();
            ConnectedClients.Clear();
            IsServer = IsClient = IsListening = false;
        }
    }

    public delegate void SceneEventCompletedDelegate(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut);

    public enum SceneEventProgressStatus { Started, SceneNotLoaded }

    public class NetworkSceneManager
    {
        private readonly NetworkManager manager;
        public event SceneEventCompletedDelegate OnLoadEventCompleted;

        internal NetworkSceneManager(NetworkManager manager)
        {
            this.manager = manager;
            Engine.SceneLoaded += OnSceneLoaded;
        }

        private string loading;

        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            loading = sceneName;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            return SceneEventProgressStatus.Started;
        }

        // Every connected client completes the load at once; none times out.
        private void OnSceneLoaded(string sceneName)
        {
            if (sceneName != loading || manager == null) return;
            loading = null;
            OnLoadEventCompleted?.Invoke(sceneName, LoadSceneMode.Single, manager.ConnectedClients.Keys.ToList(), new List<ulong>());
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false) => SpawnFor(NetworkManager.Singleton.LocalClientId, destroyWithScene);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnFor(clientId, destroyWithScene);

        /// <summary>
        /// The package's Spawn throws on a peer that is not the server. This stub spawns on any
        /// peer without that check.
        /// </summary>
        private void SpawnFor(ulong clientId, bool destroyWithScene)
        {
            OwnerClientId = clientId;
            IsSpawned = true;
            NetworkManager.Singleton.spawned.Add(this);
            if (!destroyWithScene) DontDestroyOnLoad(gameObject);
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>()) behaviour.OnNetworkSpawn();
        }

        /// <summary>
        /// This stub only overwrites the owner. The package allows ownership changes only on the
        /// server and throws elsewhere.
        /// </summary>
        public void ChangeOwnership(ulong newOwnerClientId) => OwnerClientId = newOwnerClientId;

        private void OnDestroy()
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            NetworkManager.Singleton?.spawned.Remove(this);
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>()) behaviour.OnNetworkDespawn();
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsOwner => NetworkManager != null && NetworkObject.OwnerClientId == NetworkManager.LocalClientId;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        private T value;
        public OnValueChangedDelegate OnValueChanged;
        public NetworkVariableReadPermission ReadPerm { get; }
        public NetworkVariableWritePermission WritePerm { get; }

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public T Value
        {
            get => value;
            set
            {
                // This stub stores ReadPerm and WritePerm but never checks them. In the package, a
                // write from a peer without write permission is rejected with an exception.
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)] public class ServerRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
}

namespace Unity.Netcode.Components
{
    // With no other peer there is no transform to send or receive.
    public class NetworkTransform : NetworkBehaviour { }
}

namespace Unity.Netcode.Transports.UNET
{
    public class UNetTransport : MonoBehaviour
    {
        public string ConnectAddress = "127.0.0.1";
        public int ConnectPort = 7777;
        public int ServerListenPort = 7777;
        public ulong ServerClientId => 0;
    }
}
