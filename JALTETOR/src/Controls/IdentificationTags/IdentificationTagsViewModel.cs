/*
 * Loads three identification tag parameters from the setup parameter set and exposes each as a
 * bindable view model. OnAppearing clears the save flag, fetches the setup parameters from the
 * parameter service, finds each tag by its Id and wraps it with the injected factory. Each setter
 * raises change notifications only when the new value differs from the stored one.
 */
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace JALTETOR.Controls.IdentificationTags
{
    public class IdentificationTagsViewModel : BaseViewModel
    {
        private readonly ILogger<IdentificationTagsViewModel> _logger;
        private readonly IParameterService _parameterService;
        /// <summary>
        /// Turns a raw ParameterModel into the ParameterViewModel that the view binds to; the
        /// caller supplies it, so this class never builds tag view models itself.
        /// </summary>
        private readonly Func<ParameterModel, ParameterViewModel> _parameterViewModelFactory;
        private ParameterViewModel _applicationSpecificTag;
        private ParameterViewModel _functionTag;
        private ParameterViewModel _locationTag;
        private bool _isSaveSuccess;

        /// <summary>
        /// The logger is optional; every log call uses the null-conditional operator, so a null
        /// logger only skips logging.
        /// </summary>
        public IdentificationTagsViewModel(IParameterService parameterService, Func<ParameterModel, ParameterViewModel> parameterViewModelFactory, ILogger<IdentificationTagsViewModel>? logger = null)
        {
            _parameterService = parameterService;
            _parameterViewModelFactory = parameterViewModelFactory;
            _logger = logger;
        }

        public ParameterViewModel ApplicationSpecificTag
        {
            get => _applicationSpecificTag;
            set
            {
                // Equals here is object.Equals, so assigning the same instance again raises no
                // notification.
                if (Equals(_applicationSpecificTag, value)) return;
                _applicationSpecificTag = value;
                OnPropertyChanged();
                RaisePropertyChanged(() => ApplicationSpecificTag);
            }
        }

        public ParameterViewModel FunctionTag
        {
            get => _functionTag;
            set
            {
                if (Equals(_functionTag, value)) return;
                _functionTag = value;
                OnPropertyChanged();
                RaisePropertyChanged(() => FunctionTag);
            }
        }

        /// <summary>
        /// OnAppearing resets this to false; no shown code sets it to true.
        /// </summary>
        public bool IsSaveSuccess
        {
            get => _isSaveSuccess;
            set
            {
                if (_isSaveSuccess == value) return;
                _isSaveSuccess = value;
                OnPropertyChanged();
            }
        }

        public ParameterViewModel LocationTag
        {
            get => _locationTag;
            set
            {
                if (Equals(_locationTag, value)) return;
                _locationTag = value;
                OnPropertyChanged();
                RaisePropertyChanged(() => LocationTag);
            }
        }

        /// <summary>
        /// Each call rebuilds all three tag view models from freshly fetched parameter data.
        /// </summary>
        public void OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", "OnAppearing");
            IsSaveSuccess = false;
            var parameters = _parameterService.GetParameters(eParameterSet.Setup);
            try
            {
                // Ids are matched against the enum member's name, so ParameterId.FunctionTag
                // matches the Id "FunctionTag". First throws when nothing matches; the catch then
                // ends the lookups, and tags after the missing one keep their earlier values.
                var parameter = parameters.list.First(parameter => parameter.Id == ParameterId.ApplicationSpecificTag.ToString());
                ApplicationSpecificTag = _parameterViewModelFactory(parameter);
                var functionTagParameter = parameters.list.First(parameter => parameter.Id == ParameterId.FunctionTag.ToString());
                FunctionTag = _parameterViewModelFactory(functionTagParameter);
                var locationTagParameter = parameters.list.First(parameter => parameter.Id == ParameterId.LocationTag.ToString());
                LocationTag = _parameterViewModelFactory(locationTagParameter);
            }
            catch (Exception)
            {

            }
            _logger?.LogDebug("[{_function_}] - Exit", "OnAppearing");
        }
    }
}
