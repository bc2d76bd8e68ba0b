/*
 * Shares each skin a local player rolls with every player in the session. On load it applies the
 * Harmony patches and polls every second for the network manager, then subscribes to its client
 * and server state changes. Once started, the server registers a relay handler and the client
 * registers an unlock handler. The roll postfix sends the result to the server, which rebroadcasts
 * it to all clients, and each client then unlocks the skin through the save manager.
 */
using System.Collections;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using FishNet;
using FishNet.Managing;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Transporting;
using FishNet.Object;
using UnityEngine;

namespace FairShare
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid    = "welvavik.howtofish.fairshare";
        public const string PluginName    = "FairShare";
        public const string PluginVersion = "1.0.0";

        internal static ManualLogSource Log;

        /// <summary>
        /// These flags keep the polling loop from adding the same handler again on each pass.
        /// </summary>
        private bool _clientHandlerRegistered;
        private bool _serverHandlerRegistered;

        private void Awake()
        {
            Log = Logger;
            Harmony harmony = new Harmony(PluginGuid);
            harmony.PatchAll();
            StartCoroutine(WatchForNetworkManager());
            Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
        }

        // Wait until the NetworkManager exists before subscribing to its connection state changes.
        private IEnumerator WatchForNetworkManager()
        {
            // The loop never exits, so the coroutine runs for the plugin's lifetime and does
            // nothing once both flags are set.
            while (true)
            {
                NetworkManager nm = InstanceFinder.NetworkManager;
                if (nm != null)
                {
                    if (!_clientHandlerRegistered)
                    {
                        nm.ClientManager.OnClientConnectionState += OnClientConnectionState;
                        _clientHandlerRegistered = true;
                    }
                    if (!_serverHandlerRegistered)
                    {
                        nm.ServerManager.OnServerConnectionState += OnServerConnectionState;
                        _serverHandlerRegistered = true;
                    }
                }
                yield return new WaitForSeconds(1f);
            }
        }

        private void OnClientConnectionState(ClientConnectionStateArgs args)
        {
            // Only the Started state registers the handler; every other state change is ignored.
            if (args.ConnectionState != LocalConnectionState.Started) return;
            InstanceFinder.ClientManager.RegisterBroadcast<FairShareBroadcast>(OnSkinShareReceived);
        }

        private void OnServerConnectionState(ServerConnectionStateArgs args)
        {
            if (args.ConnectionState != LocalConnectionState.Started) return;
            // The true argument requires a client to be authenticated before its message reaches
            // the relay handler.
            InstanceFinder.ServerManager.RegisterBroadcast<FairShareBroadcast>(OnServerReceivedShare, true);
        }

        // Host relays a client's skin claim to all connected clients.
        private void OnServerReceivedShare(NetworkConnection sender, FairShareBroadcast msg, Channel channel)
        {
            Log.LogInfo($"Relaying skin share from {sender.ClientId}: item {msg.ItemID}, skin {msg.SkinIndex}");
            // Every client receives the message, including the one that rolled, so the roller's
            // skin is also unlocked again through OnSkinShareReceived.
            InstanceFinder.ServerManager.Broadcast<FairShareBroadcast>(msg, true, Channel.Reliable);
        }

        // Receive a relayed skin from another player and unlock it locally.
        private void OnSkinShareReceived(FairShareBroadcast msg, Channel channel)
        {
            Log.LogInfo($"Unlocking shared skin: item {msg.ItemID}, skin {msg.SkinIndex}");
            SaveManager.UnlockSkin(msg.ItemID, msg.SkinIndex);
        }
    }

    // When a local player finishes rolling, send that skin to the lobby.
    [HarmonyPatch(typeof(SlotMachine), "OnRollFinished")]
    public static class SlotMachine_OnRollFinished_Patch
    {
        /// <summary>
        /// Harmony fills parameters named with three underscores from the instance fields of the
        /// remaining name, read after OnRollFinished returns.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(Player ____playerWhoRolled, byte ____itemIndex, byte ____skinIndex)
        {
            // Only the client that owns the rolling player sends, so a roll that every peer sees
            // produces one message rather than one per client.
            if (____playerWhoRolled == null) return;
            if (____playerWhoRolled.Owner == null) return;
            if (!____playerWhoRolled.Owner.IsLocalClient) return;

            FairShareBroadcast msg = new FairShareBroadcast
            {
                ItemID    = ____itemIndex,
                SkinIndex = ____skinIndex
            };

            Plugin.Log.LogInfo($"Sharing rolled skin with lobby: item {msg.ItemID}, skin {msg.SkinIndex}");
            // This goes to the server only; OnServerReceivedShare passes it on to the other
            // clients.
            InstanceFinder.ClientManager.Broadcast<FairShareBroadcast>(msg, Channel.Reliable);
        }
    }
}
