using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;

namespace JALTETOR.ViewModels
{
    /// <summary>
    /// One parameter of the device as an input shows it; a new value (set or passed to
    /// SetParameterCommand) is written to the parameter's set. An enumeration's value is its
    /// item, the one a picker shows.
    /// </summary>
    public class ParameterViewModel : BaseViewModel
    {
        private readonly ParameterModel _parameter;
        private readonly IParameterService _parameterService;

        public ParameterViewModel(ParameterModel parameter, IParameterService parameterService)
        {
            _parameter = parameter;
            _parameterService = parameterService;
            SetParameterCommand = new AsyncCommand<object>(SetParameter, null, null);
        }

        /// <summary>
        /// Raised when the view showing the parameter appears.
        /// </summary>
        public event Action IsAppearing;

        public string Name => _parameter.Name;
        public string Description => _parameter.Description;
        public string Unit => _parameter.Unit;
        public Types Type => _parameter.Type;
        public ValueTypes ValueType => _parameter.ValueType;
        public IList Items => (IList)_parameter.Items;
        public bool IsVisible => _parameter.IsVisible;
        public double Min => Convert.ToDouble(_parameter.Min);
        public double Max => Convert.ToDouble(_parameter.Max);
        public object Step => _parameter.Step;

        public bool IsEnabled
        {
            get => _parameter.IsEnabled;
            set => _parameter.IsEnabled = value;
        }

        public object Value
        {
            get => _parameter.Items.FirstOrDefault(item => item.Id == _parameter.Value?.ToString()) ?? _parameter.Value;
            set
            {
                // A slider hands back 4000.0 for 4000: the same value, nothing to write.
                if (Equals(Value?.ToString(), value?.ToString())) return;
                _ = SetParameter(value);
            }
        }

        public ICommand SetParameterCommand { get; }

        public void OnAppearing()
        {
            _parameter.PropertyChanged += ParameterOnPropertyChanged;
            IsAppearing?.Invoke();
        }

        public void OnDisappearing()
        {
            _parameter.PropertyChanged -= ParameterOnPropertyChanged;
        }

        /// <summary>
        /// A picked item stands for its id.
        /// </summary>
        private async Task<Unit> SetParameter(object value)
        {
            if (value is ParameterModel.ItemTuple item)
                value = item.Id;
            await _parameterService.SetParameter(_parameter.ParameterSet, _parameter, value);
            return Utils.UnitNS.Unit.Default;
        }

        private void ParameterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
    }
}
