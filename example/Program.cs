// The host's part: loads the plugin as BepInEx does, starts FishNet in host mode and has the local player roll each item:skin given.
using System;
using FishNet;
using FishNet.Managing;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        new FairShare.Plugin();
        MonoBehaviour.Step();
        InstanceFinder.NetworkManager = new NetworkManager();
        for (int frame = 0; frame < 3; frame++) MonoBehaviour.Step();
        InstanceFinder.ServerManager.StartConnection();
        InstanceFinder.ClientManager.StartConnection();
        Player player = new Player { Owner = InstanceFinder.ClientManager.Connection };
        foreach (string roll in args)
        {
            string[] parts = roll.Split(':');
            new SlotMachine().Roll(player, byte.Parse(parts[0]), byte.Parse(parts[1]));
        }
        Console.WriteLine("Unlocked skins: " + string.Join(", ", SaveManager.Unlocked));
    }
}
