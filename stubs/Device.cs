// Stand-in for the host program's communication and device layers and for the device itself: only
// the members the plug-in calls, and a simulated device that keeps its memory banks in memory.
using System;
using System.Collections.Generic;
using CommLayerInterface;
using DeviceLayerInterface;
using NetworkLayout;

namespace NetworkLayout
{
    /// <summary>
    /// A device on the network.
    /// </summary>
    public class NetworkNode
    {
    }
}

namespace CommLayer
{
    /// <summary>
    /// The answer of a device.
    /// </summary>
    public class CommunicationMessage
    {
        public byte[] Data { get; set; }
    }
}

namespace CommLayerInterface
{
    /// <summary>
    /// Reads, writes, locks and unlocks the memory banks of a node.
    /// </summary>
    public interface ICommunicationManager
    {
        byte[] ReadMemoryBank(NetworkNode node, ushort bank, byte offset, int length);

        void WriteMemoryBank(NetworkNode node, ushort bank, byte offset, byte[] data);

        void SetMemoryBankLocked(NetworkNode node, ushort bank, bool locked);
    }
}

namespace DeviceLayerInterface
{
    /// <summary>
    /// The properties a device holds.
    /// </summary>
    public interface IDeviceProperties
    {
        /// <summary>
        /// The value the device holds for a feature's parameter, or null where it holds none.
        /// </summary>
        string GetFeatureProperty(string featureId, string key);
    }
}

namespace CommLayer.Helpers
{
    /// <summary>
    /// Stand-in for the device: memory banks held as byte arrays, each locked until unlocked, and
    /// the Key=Value properties of the one feature it is used for.
    /// </summary>
    public class SimulatedDevice : ICommunicationManager, IDeviceProperties
    {
        public Dictionary<ushort, byte[]> Banks { get; } = new Dictionary<ushort, byte[]>();

        public HashSet<ushort> UnlockedBanks { get; } = new HashSet<ushort>();

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public byte[] ReadMemoryBank(NetworkNode node, ushort bank, byte offset, int length)
        {
            return Banks[bank][offset..(offset + length)];
        }

        public void WriteMemoryBank(NetworkNode node, ushort bank, byte offset, byte[] data)
        {
            if (!UnlockedBanks.Contains(bank))
            {
                throw new InvalidOperationException("Memory bank " + bank + " is locked");
            }
            data.CopyTo(Banks[bank], offset);
        }

        public void SetMemoryBankLocked(NetworkNode node, ushort bank, bool locked)
        {
            if (locked)
            {
                UnlockedBanks.Remove(bank);
            }
            else
            {
                UnlockedBanks.Add(bank);
            }
        }

        public string GetFeatureProperty(string featureId, string key)
        {
            return Properties.GetValueOrDefault(key);
        }
    }
}
