/*
 * Tests the plug-in against a simulated device, and xUnit builds a new instance for each test, so
 * each test gets its own bank, model, handler and error list. The constructor joins these in the
 * order the host uses: bank contents, an initialized model, the handler, then script, node and
 * error capture. Each test then calls the handler or the plug-in and checks the model, the bank
 * bytes or the collected errors.
 */
using System;
using System.Collections.Generic;
using CommLayer.Helpers;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using FeatureSrBridgeLoadSpecification;
using NetworkLayout;
using Utility;
using Xunit;

/// <summary>
/// Each job of the plug-in, joined to the simulated device as the host joins it.
/// </summary>
public class PluginTests
{
    private const ushort FEATURE_MB = 40192;

    private readonly FeatureSrBridgeLoadSpecification.FeatureSrBridgeLoadSpecification plugin = new FeatureSrBridgeLoadSpecification.FeatureSrBridgeLoadSpecification();
    private readonly SrBridgeLoadSpecificationKeys keys = FeatureSet.SrBridgeLoadSpecification;
    private readonly SimulatedDevice device = new SimulatedDevice();
    private readonly List<string> errors = new List<string>();
    private readonly SrBridgeLoadSpecificationViewModelData model;
    private readonly FeatureDataHandlerBase handler;

    public PluginTests()
    {
        // Bytes 4 and 5 hold the power limit with the low byte first: 0x20 + 0x4E × 256 = 32 +
        // 19968 = 20000. Byte 6 holds a dim level of 30. No bank starts unlocked, so a write only
        // succeeds if the script unlocks the bank first.
        device.Banks[FEATURE_MB] = new byte[] { 0, 0, 0, 0, 0x20, 0x4E, 30, 0, 0, 0 };
        model = NewModel();
        handler = plugin.GetDataHandler(model);
        // The script is set after the handler is built; its setter subscribes the handler to the
        // script's read events.
        handler.Script = plugin.GetScript(plugin.FeatureId, device);
        handler.ReadNode = new NetworkNode();
        handler.WriteNode = handler.ReadNode;
        // Error texts are collected so that tests can assert either none or exactly one.
        handler.ErrorMessage += (error, special) => errors.Add(error);
    }

    private SrBridgeLoadSpecificationViewModelData NewModel()
    {
        SrBridgeLoadSpecificationViewModelData viewModel = (SrBridgeLoadSpecificationViewModelData)plugin.GetViewModel(1);
        plugin.InitializeViewModel(device, viewModel);
        return viewModel;
    }

    [Fact]
    public void HandsOutScriptForItsIdOnlyAndAValidDefaultModel()
    {
        Assert.NotNull(plugin.GetScript(plugin.FeatureId, device));
        Assert.Null(plugin.GetScript("OTHER", device));
        Assert.Equal(0, model.PowerLimit.Value);
        Assert.Equal(0, model.MinimumLampDetectionDimLevel.Value);
        // Both defaults are 0 and the model counts as valid, so each parameter's range includes
        // zero.
        Assert.True(model.IsValid);
    }

    [Fact]
    public void InitializeTakesTheDevicePropertiesAndKeepsDefaultsForTheRest()
    {
        // Only PowerLimit gets a property. The dim level lookup returns null, so that parameter
        // keeps its default.
        device.Properties["PowerLimit"] = "1200";
        SrBridgeLoadSpecificationViewModelData initialized = NewModel();
        Assert.Equal(1200, initialized.PowerLimit.Value);
        Assert.Equal(0, initialized.MinimumLampDetectionDimLevel.Value);
    }

    [Fact]
    public void ReadRebuildsThePowerLimitLowByteFirstAndTakesTheDimLevel()
    {
        handler.ReadConfiguration();
        Assert.Equal(20000, model.PowerLimit.Value);
        Assert.Equal(30, model.MinimumLampDetectionDimLevel.Value);
        Assert.Empty(errors);
    }

    [Fact]
    public void WriteStoresLowByteFirstAtOffsetFourLocksAgainAndReadsBackEqual()
    {
        // 1500 is 0x05DC, so the test expects DC 05 at offsets 4 and 5. 40 is 0x28, expected at
        // offset 6.
        model.PowerLimit.Value = 1500;
        model.MinimumLampDetectionDimLevel.Value = 40;
        FeatureViewModel written = (FeatureViewModel)model.Clone();
        handler.WriteConfiguration();
        Assert.Equal(new byte[] { 0xDC, 0x05, 0x28 }, device.Banks[FEATURE_MB][4..7]);
        // An empty set shows the bank was locked again after the write.
        Assert.Empty(device.UnlockedBanks);
        handler.ReadConfiguration();
        Assert.True(model.EqualsViewModelFromDevice(written, true, true));
        Assert.Empty(errors);
    }

    [Fact]
    public void SaveGivesBothItemsOnlyForAValidModelAndWhenAllowed()
    {
        IFileDataHandler file = (IFileDataHandler)handler;
        handler.ReadConfiguration();
        FeatureData data = file.GetFeatureData(true);
        Assert.Equal(20000, data.ItemData[keys.PowerLimit].FeatureData.Rows[0][keys.PowerLimit]);
        // The cell holds a byte, so the expected value is cast; a boxed int 30 would not equal it.
        Assert.Equal((byte)30, data.ItemData[keys.MinimumLampDetectionDimLevel].FeatureData.Rows[0][keys.MinimumLampDetectionDimLevel]);
        // With saving not allowed, even a valid model gives no items.
        Assert.Empty(file.GetFeatureData(false).ItemData);
        Assert.Empty(errors);

        // One above the 20000 just saved. The test expects the model to become invalid, so no
        // items are returned and exactly one error is reported.
        model.PowerLimit.Value = 20001;
        Assert.Empty(file.GetFeatureData(true).ItemData);
        Assert.Single(errors);
    }

    [Fact]
    public void LoadReturnsTheFileValuesOnACopyAndValidatesThem()
    {
        IFileDataHandler file = (IFileDataHandler)handler;
        model.PowerLimit.Value = 1500;
        model.MinimumLampDetectionDimLevel.Value = 40;
        FeatureData data = file.GetFeatureData(true);
        model.PowerLimit.Value = 0;

        SrBridgeLoadSpecificationViewModelData loaded = (SrBridgeLoadSpecificationViewModelData)file.SetFeatureData(data, false, true);
        Assert.Equal(1500, loaded.PowerLimit.Value);
        Assert.Equal(40, loaded.MinimumLampDetectionDimLevel.Value);
        Assert.True(loaded.IsValid);
        Assert.Equal(0, model.PowerLimit.Value);

        // A dim level of 101, set directly in the table, makes the loaded copy invalid, while 40
        // was valid.
        data.ItemData[keys.MinimumLampDetectionDimLevel].FeatureData.Rows[0][keys.MinimumLampDetectionDimLevel] = (byte)101;
        Assert.False(file.SetFeatureData(data, false, true).IsValid);
    }

    [Fact]
    public void CopyAndCompareRefuseAnotherKindOfViewModel()
    {
        OtherViewModel other = new OtherViewModel();
        // The plug-in's model refuses another feature's model with an ArgumentException, both when
        // copying and when comparing.
        Assert.Throws<ArgumentException>(() => model.Copy(other));
        Assert.Throws<ArgumentException>(() => model.EqualsViewModelFromDevice(other, true, true));
    }

    /// <summary>
    /// A view model of another feature.
    /// </summary>
    private class OtherViewModel : FeatureViewModel
    {
        public OtherViewModel()
            : base("OTHER", "Other", 1, null)
        {
        }

        public override void InitializeParameterDictionary()
        {
        }

        public override object Clone()
        {
            // A shallow copy is enough here because this model never gets any parameters.
            return MemberwiseClone();
        }

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            return false;
        }
    }
}
