// Stand-in for the host program's view model framework: only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// One named value of a feature.
    /// </summary>
    public abstract class Parameter
    {
        protected Parameter(string key, string readableName)
        {
            Key = key;
            ReadableName = readableName;
        }

        public event EventHandler Changed;

        public string Key { get; }

        public string ReadableName { get; }

        public abstract bool IsValid { get; }

        /// <summary>
        /// The value as invariant text; setting it parses the text into the value.
        /// </summary>
        public abstract string Text { get; set; }

        /// <summary>
        /// Takes the value and limits of a parameter of the same type.
        /// </summary>
        public abstract void CopyFrom(Parameter other);

        protected void InvokeChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A value that is valid within Min..Max.
    /// </summary>
    public class Parameter<T> : Parameter where T : IComparable<T>, IConvertible
    {
        private T value;

        public Parameter(string key, string readableName)
            : base(key, readableName)
        {
        }

        public T Min { get; set; }

        public T Max { get; set; }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                InvokeChanged();
            }
        }

        public override bool IsValid
        {
            get
            {
                return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
            }
        }

        public override string Text
        {
            get
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            set
            {
                Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        public override void CopyFrom(Parameter other)
        {
            Parameter<T> source = (Parameter<T>)other;
            Min = source.Min;
            Max = source.Max;
            Value = source.Value;
        }
    }

    /// <summary>
    /// A feature's values as parameters by key. The model hears its parameters' changes and
    /// validates itself on each, unless its events are suspended.
    /// </summary>
    public abstract class FeatureViewModel : ICloneable
    {
        private Dictionary<string, Parameter> parameters;
        private bool eventsSuspended;

        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
            FeatureIdExtension = featureIdExtension;
        }

        /// <summary>
        /// Raised after a change; the flag is the one given to InvokeViewModelChanged.
        /// </summary>
        public event EventHandler<bool> ViewModelChanged;

        public string FeatureId { get; }

        public string ReadableName { get; }

        public int FeatureVersion { get; }

        public int? FeatureIdExtension { get; }

        public bool HasEnabled { get; set; }

        public bool IsValid { get; private set; }

        /// <summary>
        /// Setting the parameters subscribes the model to their changes and validates it.
        /// </summary>
        public Dictionary<string, Parameter> Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
                SubscribeEvents();
                Validate();
            }
        }

        public abstract void InitializeParameterDictionary();

        public abstract object Clone();

        public abstract bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration);

        /// <summary>
        /// The model is valid when every parameter is within its limits.
        /// </summary>
        public void Validate()
        {
            IsValid = parameters.Values.All(parameter => parameter.IsValid);
        }

        /// <summary>
        /// Takes each parameter's value and limits from the other model, then validates.
        /// </summary>
        public virtual void Copy(FeatureViewModel model)
        {
            HasEnabled = model.HasEnabled;
            foreach (Parameter parameter in parameters.Values)
            {
                parameter.CopyFrom(model.Parameters[parameter.Key]);
            }
            Validate();
        }

        protected bool EqualsWithParams(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            return (!compareEnable || HasEnabled == other.HasEnabled)
                && (!compareConfiguration || parameters.Values.All(parameter => parameter.Text == other.Parameters[parameter.Key].Text));
        }

        public void SubscribeEvents()
        {
            foreach (Parameter parameter in parameters.Values)
            {
                parameter.Changed += OnParameterChanged;
            }
        }

        public void UnsubscribeEvents()
        {
            foreach (Parameter parameter in parameters.Values)
            {
                parameter.Changed -= OnParameterChanged;
            }
        }

        public void SuspendEvents()
        {
            eventsSuspended = true;
        }

        public void ResumeEvents()
        {
            eventsSuspended = false;
        }

        public void InvokeViewModelChanged(bool copied)
        {
            if (!eventsSuspended)
            {
                ViewModelChanged?.Invoke(this, copied);
            }
        }

        private void OnParameterChanged(object sender, EventArgs e)
        {
            if (!eventsSuspended)
            {
                Validate();
                InvokeViewModelChanged(false);
            }
        }
    }
}
