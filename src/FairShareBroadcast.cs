/*
 * Network message carrying one rolled skin as an item index and a skin index.
 */
using FishNet.Broadcast;

namespace FairShare
{
    public struct FairShareBroadcast : IBroadcast
    {
        public byte ItemID;
        public byte SkinIndex;
    }
}
