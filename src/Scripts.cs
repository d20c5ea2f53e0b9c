/*
 * Moves the load specification between the device and two one-column DataTables. The base script
 * creates the tables and queues reads and writes under the Values name. The concrete script maps
 * these onto memory bank 40192 at offset 4. A read clears both tables, and SetData then decodes
 * the reply into one row per table, which the data handler reads back as row 0.
 */
using CommLayer;
using FeatureGenerics.Scripts.Common;
using System;
using System.Collections.Generic;
using System.Data;
using CommLayerInterface;
using NetworkLayout;
using FeatureGenerics.Scripts;
using Utility;

internal abstract class SpecificationScriptBase : FeatureScript
{
    protected SpecificationScriptBase(ICommunicationManager commManager) :
       base(commManager, (Utility.Types.CancellationToken)null)
    {
        // The table and its only column are both named by the feature key, the name GetData
        // callers use.
        DataTable powerLimitTable = new DataTable(FeatureSet.SrBridgeLoadSpecification.PowerLimit);
        powerLimitTable.Columns.Add(FeatureSet.SrBridgeLoadSpecification.PowerLimit, typeof(int));
        FeatureData.Add(FeatureSet.SrBridgeLoadSpecification.PowerLimit, powerLimitTable);

        DataTable dimLevelTable = new DataTable(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel);
        dimLevelTable.Columns.Add(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel, typeof(byte));
        FeatureData.Add(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel, dimLevelTable);
    }

    protected abstract void ReadLoadSpecificationBank(NetworkNode node);

    protected abstract void WriteLoadSpecificationBank(byte[] data, NetworkNode node);

    /// <summary>
    /// Clearing first leaves exactly one row per table after the read; without it, rows would pile
    /// up and the handler's Rows[0] would keep returning the first value ever read.
    /// </summary>
    internal void ReadSpecification(NetworkNode node)
    {
        FeatureData[FeatureSet.SrBridgeLoadSpecification.PowerLimit].Clear();
        FeatureData[FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel].Clear();
        QueueAction(() => ReadLoadSpecificationBank(node), FeatureSet.SrBridgeLoadSpecification.Values, ReadWriteStatus.Reading, node);
    }

    /// <summary>
    /// The byte array is captured by the queued closure, so it is written as it was when queued.
    /// </summary>
    internal void WriteSpecification(byte[] data, NetworkNode node)
    {
        QueueAction(() => WriteLoadSpecificationBank(data, node), FeatureSet.SrBridgeLoadSpecification.Values, ReadWriteStatus.Writing, node);
    }
}

internal class LoadSpecificationScript : SpecificationScriptBase
{
    /// <summary>
    /// The only bank reported by UsedMemoryBanks and the one every read and write here targets.
    /// </summary>
    private const ushort FEATURE_MB = 40192;
    private const byte LOAD_SPECIFICATION_START = 4;

    /// <summary>
    /// A shift by 8 bits moves a value by one byte.
    /// </summary>
    private const int FIRST_BYTE_SHIFT = 8;

    public LoadSpecificationScript(ICommunicationManager commManager) :
       base(commManager)
    {
    }

    public override List<ushort> UsedMemoryBanks()
    {
        return new List<ushort>()
            {
                FEATURE_MB
            };
    }

    protected override void ReadLoadSpecificationBank(NetworkNode node)
    {
        // Reads 6 bytes from offset 4; SetData then uses bytes 0, 1 and 2 of the returned data.
        ReadMemoryBank(FEATURE_MB, 6, LOAD_SPECIFICATION_START, SetData, node);
    }

    protected override void WriteLoadSpecificationBank(byte[] data, NetworkNode node)
    {
        // The bank is unlocked before the write and locked again afterwards; this order brackets
        // the write.
        UnlockMemoryBank(FEATURE_MB, node);
        // Writes the 3-byte buffer built by WriteConfiguration at the offset the read starts from.
        WriteMemoryBank(FEATURE_MB, LOAD_SPECIFICATION_START, data, node);
        LockMemoryBank(FEATURE_MB, node);
    }

    /// <summary>
    /// Little-endian decode: Data[0]=0x20 and Data[1]=0x4E give (0x4E &lt;&lt; 8) + 0x20 = 0x4E20 =
    /// 20000.
    /// </summary>
    private void SetData(CommunicationMessage message)
    {
        /// Convert low uint byte and high uint byte into full word ///
        FeatureData[FeatureSet.SrBridgeLoadSpecification.PowerLimit].Rows.Add((message.Data[1] << FIRST_BYTE_SHIFT) + message.Data[0]);
        // The dim level is taken from byte 2 of the read, right after the power limit.
        FeatureData[FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel].Rows.Add(message.Data[2]);
    }
}
