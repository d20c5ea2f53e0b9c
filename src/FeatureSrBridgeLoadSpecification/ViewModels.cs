/*
 * Holds the feature's two editable values in the base Parameters dictionary: a power limit (int, 0
 * to 20000) and a minimum lamp detection dim level (byte, 0 to 100). The data class builds the
 * dictionary and sets ranges and defaults, and it copies, clones and compares instances after
 * checking their type. The sealed subclass only changes Copy, so that event handlers are detached
 * while values are replaced. Clone goes through the copy constructor, which rebuilds the
 * dictionary and then fills it from the source through base.Copy.
 */
using System;
using System.Collections.Generic;
using FeatureGenerics.ViewModel;
using Utility;

namespace FeatureSrBridgeLoadSpecification
{
    public sealed class SrBridgeLoadSpecificationViewModel : SrBridgeLoadSpecificationViewModelData
    {
        public SrBridgeLoadSpecificationViewModel(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
        }

        /// <summary>
        /// Events are unsubscribed while the values are replaced and resubscribed afterwards;
        /// base.Copy already raises InvokeViewModelChanged(true) once, and this raises it again
        /// after resubscribing.
        /// </summary>
        public override void Copy(FeatureViewModel model)
        {
            UnsubscribeEvents();
            base.Copy(model);
            SubscribeEvents();
            InvokeViewModelChanged(true);
        }
    }

    public class SrBridgeLoadSpecificationViewModelData : FeatureViewModel
    {
        /// <summary>
        /// Each access looks the entry up in Parameters, and the "as" cast gives null if the entry
        /// is not a Parameter&lt;int&gt;.
        /// </summary>
        public Parameter<int> PowerLimit
        {
            get
            {
                return Parameters[FeatureSet.SrBridgeLoadSpecification.PowerLimit] as Parameter<int>;
            }
        }

        /// <summary>
        /// Same lookup as PowerLimit, typed as byte to match the single byte the device stores.
        /// </summary>
        public Parameter<byte> MinimumLampDetectionDimLevel
        {
            get
            {
                return Parameters[FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel] as Parameter<byte>;
            }
        }

        /// <summary>
        /// The dictionary must exist before SetDefaultValues indexes it, so these two calls can't
        /// be swapped.
        /// </summary>
        public SrBridgeLoadSpecificationViewModelData(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            InitializeParameterDictionary();
            SetDefaultValues();
        }

        /// <summary>
        /// SetDefaultValues is skipped here; the values come from base.Copy of the source model
        /// instead.
        /// </summary>
        public SrBridgeLoadSpecificationViewModelData(SrBridgeLoadSpecificationViewModelData model)
            : base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            InitializeParameterDictionary();
            base.Copy(model);
        }

        /// <summary>
        /// Even when called on the sealed subclass, the clone is a plain
        /// SrBridgeLoadSpecificationViewModelData.
        /// </summary>
        public override object Clone()
        {
            return new SrBridgeLoadSpecificationViewModelData(this);
        }

        /// <summary>
        /// Throws ArgumentException for any view model that is not this type, before anything is
        /// copied.
        /// </summary>
        public override void Copy(FeatureViewModel model)
        {
            SrBridgeLoadSpecificationViewModelData sourceModel = model as SrBridgeLoadSpecificationViewModelData;
            if (sourceModel == null)
                throw new ArgumentException("Cannot copy non-Configuration Profile feature ViewModel");
            base.Copy(model);

            InvokeViewModelChanged(true);
        }

        /// <summary>
        /// A model of another type throws instead of returning false; otherwise the comparison is
        /// left to EqualsWithParams.
        /// </summary>
        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            SrBridgeLoadSpecificationViewModelData sourceModel = other as SrBridgeLoadSpecificationViewModelData;
            if (sourceModel == null)
                throw new ArgumentException("Cannot copy non-Configuration Profile feature ViewModel");
            return base.EqualsWithParams(sourceModel, compareEnable, compareConfiguration);
        }

        /// <summary>
        /// Initializes all parameters with human readable strings
        /// </summary>
        public sealed override void InitializeParameterDictionary()
        {
            // The same FeatureSet keys also name the DataTables and columns in the script and the
            // data handler, so all three must use the same strings.
            Parameters = new Dictionary<string, Parameter>()
            {
                {FeatureSet.SrBridgeLoadSpecification.PowerLimit, new Parameter<int>(FeatureSet.SrBridgeLoadSpecification.PowerLimit,
                                                                                       Strings.BridgeLoadSpecificationPowerLimit) },
                {FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel, new Parameter<byte>(FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel, 
                                                                                                            Strings.BridgeLoadSpecificationLampDimLevel) },
            };
        }

        /// <summary>
        /// A power limit of 20000 fits in the two bytes that WriteConfiguration sends, and the dim
        /// level range fits in one byte.
        /// </summary>
        private void SetDefaultValues()
        {
            HasEnabled = true;

            (Parameters[FeatureSet.SrBridgeLoadSpecification.PowerLimit] as Parameter<int>).Min = 0;
            (Parameters[FeatureSet.SrBridgeLoadSpecification.PowerLimit] as Parameter<int>).Max = 20000;
            (Parameters[FeatureSet.SrBridgeLoadSpecification.PowerLimit] as Parameter<int>).Value = 0;

            (Parameters[FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel] as Parameter<byte>).Min = 0;
            (Parameters[FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel] as Parameter<byte>).Max = 100;
            (Parameters[FeatureSet.SrBridgeLoadSpecification.MinimumLampDetectionDimLevel] as Parameter<byte>).Value = 0;
        }
    }
}
