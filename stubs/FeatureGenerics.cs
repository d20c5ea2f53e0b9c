// Stand-in for the host program's FeatureGenerics framework: only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.Scripts.Common;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureGenerics
{
    /// <summary>
    /// Moves a feature's values between its view model and a saved file.
    /// </summary>
    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();

        FeatureData GetFeatureData(bool allowSaving);

        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
    }

    /// <summary>
    /// A feature's values as saved, one item a value.
    /// </summary>
    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            FeatureId = featureId;
            FeatureIdExtension = featureIdExtension;
            FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }

        public int? FeatureIdExtension { get; }

        public int FeatureVersion { get; }

        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    /// <summary>
    /// One saved value as a table.
    /// </summary>
    public class FeatureItemData
    {
        public string ItemName { get; set; }

        public DataTable FeatureData { get; set; }
    }

    public static class FeatureGenericStrings
    {
        public const string DataHandler_Error_FeatureDataIsInvalid = "The data of feature {0} is not valid.";
    }
}

namespace FeatureGenerics.Interfaces
{
    /// <summary>
    /// A set of features; the plug-in only passes it on.
    /// </summary>
    public interface IFeatures
    {
    }

    /// <summary>
    /// What the host asks of a feature plug-in.
    /// </summary>
    public interface IFeaturePlugin
    {
        string FeatureId { get; }

        FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null);

        FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, object specialParametersObject = null);

        void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null);

        FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null);
    }
}

namespace FeatureGenerics.Scripts.Common
{
    public enum ReadWriteStatus
    {
        Reading,
        Writing
    }
}

namespace FeatureGenerics.Scripts
{
    /// <summary>
    /// Reads and writes a feature's memory banks through the communication manager and keeps what
    /// it read as tables by name.
    /// </summary>
    public abstract class FeatureScript
    {
        private readonly ICommunicationManager commManager;

        protected FeatureScript(ICommunicationManager commManager, Utility.Types.CancellationToken cancellationToken)
        {
            this.commManager = commManager;
        }

        /// <summary>
        /// Raised with the feature name once a read's data has arrived.
        /// </summary>
        public event Action<string> FeatureDataReceived;

        protected Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        public DataTable GetData(string name)
        {
            return FeatureData[name];
        }

        public abstract List<ushort> UsedMemoryBanks();

        protected void QueueAction(Action action, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            action();
            if (status == ReadWriteStatus.Reading)
            {
                FeatureDataReceived?.Invoke(featureName);
            }
        }

        protected void ReadMemoryBank(ushort bank, int length, byte offset, Action<CommunicationMessage> callback, NetworkNode node)
        {
            callback(new CommunicationMessage { Data = commManager.ReadMemoryBank(node, bank, offset, length) });
        }

        protected void WriteMemoryBank(ushort bank, byte offset, byte[] data, NetworkNode node)
        {
            commManager.WriteMemoryBank(node, bank, offset, data);
        }

        protected void UnlockMemoryBank(ushort bank, NetworkNode node)
        {
            commManager.SetMemoryBankLocked(node, bank, false);
        }

        protected void LockMemoryBank(ushort bank, NetworkNode node)
        {
            commManager.SetMemoryBankLocked(node, bank, true);
        }
    }
}

namespace FeatureGenerics.DataHandler
{
    /// <summary>
    /// Joins a feature's view model to its script: reads fill TempModel, which the Model then
    /// takes; failures and errors go to ErrorMessage.
    /// </summary>
    public abstract class FeatureDataHandlerBase
    {
        private FeatureScript script;

        protected FeatureDataHandlerBase(FeatureViewModel viewModel, FeatureKeys featureKeys)
        {
            Model = viewModel;
            TempModel = (FeatureViewModel)viewModel.Clone();
            FeatureId = featureKeys.FeatureId;
        }

        /// <summary>
        /// Raised with an error message and its special text.
        /// </summary>
        public event Action<string, string> ErrorMessage;

        public string FeatureId { get; }

        public FeatureViewModel Model { get; }

        protected FeatureViewModel TempModel { get; }

        public NetworkNode ReadNode { get; set; }

        public NetworkNode WriteNode { get; set; }

        /// <summary>
        /// Set by the host; from then on each read's data goes to HandleFeatureDataReceived and
        /// then into the Model.
        /// </summary>
        public FeatureScript Script
        {
            get
            {
                return script;
            }
            set
            {
                script = value;
                script.FeatureDataReceived += featureName =>
                {
                    HandleFeatureDataReceived(featureName);
                    Model.Copy(TempModel);
                };
            }
        }

        public abstract void ReadConfiguration();

        public abstract void WriteConfiguration();

        public abstract void HandleFeatureDataReceived(string featureName);

        protected void InvokeErrorMessage(string error, string special)
        {
            ErrorMessage?.Invoke(error, special);
        }

        protected void ExecuteReadWriteFunction(Action action, string featureName)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                InvokeErrorMessage(exception.Message, featureName);
            }
        }
    }
}
