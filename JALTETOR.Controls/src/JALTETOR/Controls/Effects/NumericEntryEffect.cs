/*
 * Routing effect that carries numeric-entry settings (value type, minimum, maximum and an
 * empty-text value) for a platform effect, and checks text against them. Each setting prefers its
 * provider delegate, when one is set, over the stored field, so callers can supply live values.
 * The check methods read these settings at call time and pass them to string extensions.
 */
using System;
using JALTETOR.Utils.Extensions.Types;
using Xamarin.Forms;

namespace JALTETOR.Controls.Effects
{
    public class NumericEntryEffect : RoutingEffect
    {
        public NumericEntryEffect() : base("ObsaTra.NumericEntryEffect")
        {
        }

        private Type _valueType = typeof(int);
        public Type ValueType
        {
            get => ValueTypeProvider?.Invoke() ?? _valueType;
            set => _valueType = value;
        }
        public Func<Type> ValueTypeProvider { get; set; }

        private double _min = 0d;
        public double Min
        {
            get => MinProvider?.Invoke() ?? _min;
            set => _min = value;
        }
        public Func<double> MinProvider { get; set; }

        private double _max = double.MaxValue;
        public double Max
        {
            get => MaxProvider?.Invoke() ?? _max;
            set => _max = value;
        }
        public Func<double> MaxProvider { get; set; }

        private double? _emptyValue = null;
        public double? EmptyValue
        {
            get
            {
                var provider = EmptyValueProvider?.Invoke();
                // A provider that returns null falls back to the stored value, so a provider
                // cannot force null over a set EmptyValue.
                return provider != null ? provider : _emptyValue;
            }
            set => _emptyValue = value;
        }
        public Func<double?> EmptyValueProvider { get; set; }

        public double? TryParseInRange(string text)
        {
            return text.TryParseWithMinMax(ValueType, Min, Max);
        }

        public bool IsValidNumberAndInRange(string text)
        {
            return text.IsValidNumber(ValueType, Min, Max);
        }

        /// <summary>
        /// Only Max is passed, so values below Min are not rejected by this check.
        /// </summary>
        public bool IsValidNumberMaxCapped(string text)
        {
            return text.IsValidNumberMaxCaped(ValueType, Max);
        }
    }
}
