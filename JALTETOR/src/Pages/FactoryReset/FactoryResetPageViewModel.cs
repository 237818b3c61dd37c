/*
 * Confirms a reset with the user and then asks the parameter service to load the default parameter
 * set on the device, exposing the outcome as bindable properties. Both commands follow the same
 * path: show a yes/no dialog, hide any old result, await the service, store localized result text,
 * then flag the result as available. OnAppearing clears this state on each visit, and every setter
 * raises change notification only when the value actually changes.
 */
using System;
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
using Unit = JALTETOR.Utils.UnitNS.Unit;

namespace JALTETOR.Pages.FactoryReset
{
    public class FactoryResetPageViewModel : BasePageViewModel
    {
        private readonly IParameterService _parameterService;

        /// <summary>
        /// Localized result text: a success message, or an error message with the service's
        /// description appended.
        /// </summary>
        private string mResetResult;

        /// <summary>
        /// Stays false while a reset is running and until one finishes, so views can hide
        /// ResetResult until then.
        /// </summary>
        private bool mResetResultAvailable = false;

        private bool mResetWasSuccessful = false;

        public FactoryResetPageViewModel(IParameterService parameterService, BasePageVMDependencies basePageVmDependencies, ILogger<FactoryResetPageViewModel> logger = null) 
            : base(basePageVmDependencies, true, logger)
        {
            _parameterService = parameterService;

            // Each command returns Unit because only completion matters, not a value.
            ResetParametersCommand = new AsyncCommand(ResetParametersCommandExecute);
            ResetToDefaultCommand = new AsyncCommand(ResetToDefaultCommandExecute);
        }

        public IAsyncCommand ResetParametersCommand { get; }

        public IAsyncCommand ResetToDefaultCommand { get; }

        public string ResetResult
        {
            get => mResetResult;

            set
            {
                // Ordinal comparison, so only an exact text change notifies; null and empty count
                // as different.
                if (string.Equals(mResetResult, value, StringComparison.Ordinal)) return;

                mResetResult = value;
                OnPropertyChanged(nameof(ResetResult));
            }
        }

        public bool ResetResultAvailable
        {
            get => mResetResultAvailable;

            set
            {
                if (mResetResultAvailable == value) return;

                mResetResultAvailable = value;
                OnPropertyChanged(nameof(ResetResultAvailable));
            }
        }

        public bool ResetWasSuccessful
        {
            get => mResetWasSuccessful;

            set
            {
                if (mResetWasSuccessful == value) return;

                mResetWasSuccessful = value;
                OnPropertyChanged(nameof(ResetWasSuccessful));
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Cleared on each appearance so a result from an earlier visit is not shown.
            ResetResultAvailable = false;
            ResetWasSuccessful = false;
            ResetResult = string.Empty;
        }

        private async Task<Unit> ResetParametersCommandExecute()
        {
            // DisplayAlert yields true only for the Dialog_Yes button; otherwise nothing is reset
            // and Unit is returned.
            var reset = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                TranslateManager.Instance["Dialog_ResetParameters_Title"],
                TranslateManager.Instance["Dialog_ResetParameters_Description"],
                TranslateManager.Instance["Dialog_Yes"],
                TranslateManager.Instance["Dialog_No"]);

            if (reset)
            {
                // Hidden before the await so the previous result is not shown while the service
                // call runs.
                ResetResultAvailable = false; 
                (bool success, string errorDescription) res = await _parameterService.LoadDefaultParameterSetOnDevice();

                // For example, a failure with description "timeout" gives the translated error
                // text followed by ": timeout".
                ResetResult = res.success
                    ? TranslateManager.Instance["Page_FactoryReset_DeviceReset"]
                    : TranslateManager.Instance["Page_FactoryReset_DeviceResetError"] + ": " + res.errorDescription;

                ResetWasSuccessful = res.success;
                // Set last, so anything reacting to this flag already sees the new text and
                // success value.
                ResetResultAvailable = true;
            }

            return Unit.Default;
        }

        private async Task<Unit> ResetToDefaultCommandExecute()
        {
            // Same confirm-then-reset flow as above, using the reset-device dialog texts.
            var reset = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                TranslateManager.Instance["Dialog_ResetDevice_Title"],
                TranslateManager.Instance["Dialog_ResetDevice_Description"],
                TranslateManager.Instance["Dialog_Yes"],
                TranslateManager.Instance["Dialog_No"]);

            if (reset)
            {
                ResetResultAvailable = false;
                (bool success, string errorDescription) res = await _parameterService.LoadDefaultParameterSetOnDevice();

                ResetResult = res.success
                    ? TranslateManager.Instance["Page_FactoryReset_ParametersReset"]
                    : TranslateManager.Instance["Page_FactoryReset_ParametersResetError"] + ": " + res.errorDescription;

                ResetResultAvailable = true;
            }

            return Unit.Default;
        }
    }
}
