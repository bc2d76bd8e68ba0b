// Plain stand-ins for Unity, BepInEx, FishNet in host mode and the game's classes, so the plugin builds and runs here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        private static readonly List<IEnumerator> Routines = new List<IEnumerator>();

        // As the engine does when a component is made.
        public MonoBehaviour()
        {
            // Only a non-public Awake is found here, and it runs inside the constructor, while
            // Unity calls Awake whatever its access.
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Routines.Add(routine);
        }

        // The host calls this once a frame: every kept routine runs on to its next yield.
        public static void Step()
        {
            // Whatever a routine yields is ignored, so each Step resumes it once and a
            // WaitForSeconds lasts one Step, while Unity waits out the given seconds.
            Routines.RemoveAll(routine => !routine.MoveNext());
        }
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }
}

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger = new ManualLogSource();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogInfo(object data) => Console.WriteLine(data);
    }
}

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager;
        public static ClientManager ClientManager => NetworkManager.ClientManager;
        public static ServerManager ServerManager => NetworkManager.ServerManager;
    }
}

namespace FishNet.Managing
{
    public class NetworkManager
    {
        public ClientManager ClientManager = new ClientManager();
        public ServerManager ServerManager = new ServerManager();
    }

    public class ClientManager
    {
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;
        public NetworkConnection Connection = new NetworkConnection { IsLocalClient = true };
        internal readonly List<Delegate> Handlers = new List<Delegate>();

        public void StartConnection() => OnClientConnectionState?.Invoke(new ClientConnectionStateArgs { ConnectionState = LocalConnectionState.Started });

        public void RegisterBroadcast<T>(Action<T, Channel> handler) => Handlers.Add(handler);

        // Host mode: the server is in this process, so the message goes straight to its handlers.
        public void Broadcast<T>(T message, Channel channel)
        {
            // The server handlers run synchronously inside this call, with the local Connection as
            // sender, where FishNet would send the message through its transport.
            foreach (var handler in InstanceFinder.ServerManager.Handlers.OfType<Action<NetworkConnection, T, Channel>>()) handler(Connection, message, channel);
        }
    }

    public class ServerManager
    {
        public event Action<ServerConnectionStateArgs> OnServerConnectionState;
        internal readonly List<Delegate> Handlers = new List<Delegate>();

        public void StartConnection() => OnServerConnectionState?.Invoke(new ServerConnectionStateArgs { ConnectionState = LocalConnectionState.Started });

        public void RegisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler, bool requireAuthenticated) => Handlers.Add(handler);

        public void Broadcast<T>(T message, bool requireAuthenticated, Channel channel)
        {
            // The requireAuthenticated argument is ignored in this stub.
            foreach (var handler in InstanceFinder.ClientManager.Handlers.OfType<Action<T, Channel>>()) handler(message, channel);
        }
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public int ClientId;
        public bool IsLocalClient;
    }
}

namespace FishNet.Object
{
    public class NetworkBehaviour
    {
        public NetworkConnection Owner;
    }
}

namespace FishNet.Broadcast
{
    public interface IBroadcast { }
}

namespace FishNet.Transporting
{
    public enum Channel { Reliable }

    public enum LocalConnectionState { Started }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
    }

    public struct ServerConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
    }
}

public class Player : FishNet.Object.NetworkBehaviour { }

public class SlotMachine
{
    private Player _playerWhoRolled;
    private byte _itemIndex;
    private byte _skinIndex;

    public void Roll(Player player, byte item, byte skin)
    {
        _playerWhoRolled = player;
        _itemIndex = item;
        _skinIndex = skin;
        OnRollFinished();
    }

    // The game's own body is not rebuilt: the plugin's postfix is what shares.
    private void OnRollFinished() { }
}

public static class SaveManager
{
    public static readonly List<string> Unlocked = new List<string>();

    public static void UnlockSkin(byte item, byte skin) => Unlocked.Add($"{item}:{skin}");
}
