using DeviceLayerInterface;
using FeatureGenerics.ViewModel;

namespace FeatureSrBridgeLoadSpecification
{
    internal static class h
    {
        /// <summary>
        /// Gives each parameter of the view model the value the device's properties hold for it;
        /// a parameter with no value there keeps its default. The model is validated afterwards.
        /// </summary>
        internal static void av(IDeviceProperties properties, FeatureViewModel viewModel)
        {
            foreach (Parameter parameter in viewModel.Parameters.Values)
            {
                string value = properties.GetFeatureProperty(viewModel.FeatureId, parameter.Key);
                if (value != null)
                {
                    parameter.Text = value;
                }
            }
            viewModel.Validate();
        }
    }
}
