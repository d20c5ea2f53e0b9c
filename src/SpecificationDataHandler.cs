/*
 * Connects the view model to the device script and to saved feature files. ReadConfiguration
 * queues a read, and when the script reports the Values name, HandleFeatureDataReceived copies row
 * 0 of each script table into TempModel. WriteConfiguration packs Model into three bytes (power
 * limit low byte, high byte, dim level) and queues the write. GetFeatureData and SetFeatureData
 * turn Model into FeatureData, and FeatureData into a new view model, using one single-row table
 * per parameter keyed by the FeatureSet names.
 */
using System;
using System.Data;

using CommLayerInterface;
using DeviceLayerInterface;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureSrBridgeLoadSpecification;
using NetworkLayout;
using Utility;

using FeatureGenericStrings=FeatureGenerics.FeatureGenericStrings;

internal class SpecificationDataHandler : FeatureDataHandlerBase, IFileDataHandler
{
    private const int FIRST_BYTE_SHIFT = 8;

    public SpecificationDataHandler(FeatureGenerics.ViewModel.FeatureViewModel viewModel)
        : base(viewModel, FeatureSet.SrBridgeLoadSpecification)
    {
    }

    /// <summary>
    /// Hides base.Model with a typed view; it is null if the base model is of another type.
    /// </summary>
    private SrBridgeLoadSpecificationViewModelData Model
    {
        get
        {
            return base.Model as SrBridgeLoadSpecificationViewModelData;
        }
    }

    /// <summary>
    /// Values read from the device go into TempModel through this property, not into Model.
    /// </summary>
    private SrBridgeLoadSpecificationViewModelData ViewModelTemp
    {
        get
        {
            return TempModel as SrBridgeLoadSpecificationViewModelData;
        }
    }
            
    public bool IsDataValidForSaving()
    {
        return Model.IsValid;
    }

    /// <summary>
    /// An invalid model raises an error message and returns a FeatureData holding only id,
    /// extension and version; with allowSaving false the result is likewise empty of items.
    /// </summary>
    public FeatureData GetFeatureData(bool allowSaving)
    {
        FeatureData featureData = new FeatureData(FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);
        if (Model.IsValid == false)
        {
            string error = String.Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, FeatureId);
            InvokeErrorMessage(error, null);
            return featureData;
        }

        if (allowSaving)
        {
            FeatureItemData powerLimitFeatureItemData = new FeatureItemData();
            DataTable powerLimitDataTable = new DataTable(FeatureSet.SrBridgeLoadSpecification.PowerLimit);
            powerLimitDataTable.Columns.Add(FeatureSet.SrBridgeLoadSpecification.PowerLimit, typeof(int));
            // The column type must stay int, because SetFeatureData unboxes this cell with an
            // (int) cast.
            powerLimitDataTable.Rows.Add(Model.PowerLimit.Value);

            powerLimitFeatureItemData.ItemName = FeatureSet.SrBridgeLoadSpecification.PowerLimit;

            
            FeatureItemData minimumLampDetectionDimLevelFeatureItemData = new FeatureItemData();
            DataTable minimumLampDetectionDimLevelDataTable = new DataTable(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel);
            minimumLampDetectionDimLevelDataTable.Columns.Add(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel, typeof(byte));
            // Stored as byte, matching the (byte) unboxing in SetFeatureData.
            minimumLampDetectionDimLevelDataTable.Rows.Add(Model.MinimumLampDetectionDimLevel.Value);

            minimumLampDetectionDimLevelFeatureItemData.ItemName = FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel;

            powerLimitFeatureItemData.FeatureData = powerLimitDataTable;
            featureData.ItemData.Add(powerLimitFeatureItemData.ItemName, powerLimitFeatureItemData);

            minimumLampDetectionDimLevelFeatureItemData.FeatureData = minimumLampDetectionDimLevelDataTable;
            featureData.ItemData.Add(minimumLampDetectionDimLevelFeatureItemData.ItemName, minimumLampDetectionDimLevelFeatureItemData);
        }

        return featureData;
    }

    /// <summary>
    /// Works on a clone, so Model is left unchanged; the caller receives the new view model.
    /// </summary>
    public FeatureGenerics.ViewModel.FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        SrBridgeLoadSpecificationViewModelData viewModel = (SrBridgeLoadSpecificationViewModelData)Model.Clone();
        if (allowLoadingConfiguration)
        {
            // Events are suspended while both values are set and resumed afterwards.
            viewModel.SuspendEvents();
            // Both items must be present, each with at least one row, or this lookup and the row
            // access fail.
            FeatureItemData item = data.ItemData[FeatureSet.SrBridgeLoadSpecification.PowerLimit];
            viewModel.PowerLimit.Value = (int)item.FeatureData.Rows[0][FeatureSet.SrBridgeLoadSpecification.PowerLimit];
            item = data.ItemData[FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel];
            viewModel.MinimumLampDetectionDimLevel.Value = (byte)item.FeatureData.Rows[0][FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel];
            viewModel.ResumeEvents();
        }
        // Validate runs even when configuration loading is off, so the clone is validated in every
        // case.
        viewModel.Validate();
        return viewModel;
    }

    /// <summary>
    /// Only the Values name is handled; other names are ignored.
    /// </summary>
    public override void HandleFeatureDataReceived(string featureName)
    {
        if (featureName == FeatureSet.SrBridgeLoadSpecification.Values)
        {
            DataTable dataTable = Script.GetData(FeatureSet.SrBridgeLoadSpecification.PowerLimit);
            // Relies on ReadSpecification having cleared the table, so row 0 is the value just
            // read.
            ViewModelTemp.PowerLimit.Value = dataTable.Rows[0].Field<int>(FeatureSet.SrBridgeLoadSpecification.PowerLimit);
            dataTable = Script.GetData(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel);
            ViewModelTemp.MinimumLampDetectionDimLevel.Value = dataTable.Rows[0].Field<byte>(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel);
        }
    }

    public override void ReadConfiguration()
    {
        // The cast throws if the handler's script is not a LoadSpecificationScript.
        LoadSpecificationScript script = (LoadSpecificationScript)Script;
        ExecuteReadWriteFunction(
            () => script.ReadSpecification(ReadNode), FeatureSet.SrBridgeLoadSpecification.Values);
    }

    public override void WriteConfiguration()
    {
        LoadSpecificationScript script = (LoadSpecificationScript)Script;
        // Example: PowerLimit 20000 = 0x4E20 and dim level 50 give the buffer {0x20, 0x4E, 50},
        // which SetData decodes back to the same values.
        byte lowByte = (byte)(Model.PowerLimit.Value & 0xFF);
        byte highByte = (byte)((Model.PowerLimit.Value >> FIRST_BYTE_SHIFT) & 0xFF);
        // The buffer is built before queuing, so later edits to Model do not change what is
        // written.
        byte[] data = new byte[] { lowByte, highByte, Model.MinimumLampDetectionDimLevel.Value };
        ExecuteReadWriteFunction(
            () => script.WriteSpecification(data, WriteNode), FeatureSet.SrBridgeLoadSpecification.Values);
    }
}
