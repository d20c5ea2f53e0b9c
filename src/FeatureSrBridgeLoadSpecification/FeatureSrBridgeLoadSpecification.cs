/*
 * Acts as the plugin entry point for the bridge load-specification feature, handing out the device
 * script, the view model and the data handler that the other files implement. The script is
 * created only for the id "SR_BRIDGE_LOAD_SPECIFICATION", and the data handler is built around the
 * view model that GetViewModel produces.
 */
using CommLayer;
using CommLayer.Helpers;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Scripts;
using FeatureGenerics.Scripts.Common;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureSrBridgeLoadSpecification
{
    public class FeatureSrBridgeLoadSpecification : IFeaturePlugin
    {
        public string FeatureId
        {
            get
            {
                return  FeatureSet.SrBridgeLoadSpecification.FeatureId;
            }
        }

        /// <summary>
        /// Any other scriptId yields null, so callers must check the result before using it.
        /// </summary>
        public FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null)
        {
            switch(scriptId)
            {
                case "SR_BRIDGE_LOAD_SPECIFICATION":
                {
                    return new LoadSpecificationScript(commManager);
                }
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The view model is always built from the FeatureSet id and short name; the featureId and
        /// readableName arguments are not used.
        /// </summary>
        public FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, object specialParametersObject = null)
        {
            return new SrBridgeLoadSpecificationViewModel(FeatureSet.SrBridgeLoadSpecification.FeatureId,
                                     FeatureSet.SrBridgeLoadSpecification.ShortName,
                                     featureVersion);
        }

        public void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null)
        {
            h.av(properties, viewModel);
        }

        /// <summary>
        /// The cast uses "as", so a view model of another type reaches the handler as null.
        /// </summary>
        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null)
        {
            return new SpecificationDataHandler(viewModel as SrBridgeLoadSpecificationViewModel);
        }
    }
}
