/*
 * Drives the first wizard page. One command restores the device's default parameter set and
 * reports the outcome; the other moves to the next page with the current parameters. The three
 * result properties raise PropertyChanged only when their value changes, and OnAppearing clears
 * them so an earlier outcome is not shown again.
 */
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.WizardStart;

public class WizardStartPageViewModel : BasePageViewModel
{
    public IAsyncCommand ResetParametersCommand { get; }
    public IAsyncCommand StartWithCurrentCommand { get; }

    private readonly IParameterService _parameterService;
    private readonly IRouter _router;

    public WizardStartPageViewModel(IParameterService parameterService, BasePageVMDependencies basePageVmDependencies, IRouter router,
        ILogger<WizardStartPageViewModel> logger = null) : base(basePageVmDependencies, true, logger)
    {
        _parameterService = parameterService;
        _router = router;

        // Both commands run through AsyncCommand, and a successful reset ends in the same forward
        // move as StartWithCurrentCommand.
        ResetParametersCommand = new AsyncCommand(ResetToDefault);
        StartWithCurrentCommand = new AsyncCommand(StartWithCurrent);

    }


    private string _resetResult;
    public string ResetResult
    {
        get => _resetResult;
        set
        {
            if (_resetResult == value)
            {
                return;
            }

            _resetResult = value;
            OnPropertyChanged();
        }
    }
    private bool _resetResultAvailable = false;
    public bool ResetResultAvailable
    {
        get => _resetResultAvailable;
        set
        {
            if (_resetResultAvailable == value)
            {
                return;
            }

            _resetResultAvailable = value;
            OnPropertyChanged();
        }
    }
    
    private bool _resetWasSuccessful = false;
    public bool ResetWasSuccessful  
    {
        get => _resetWasSuccessful;
        set
        {
            if (_resetWasSuccessful == value)
            {
                return;
            }

            _resetWasSuccessful = value;
            OnPropertyChanged();
        }
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        ResetResultAvailable = false;
        ResetWasSuccessful = false;
        ResetResult = string.Empty;
    }

    private async Task<Unit> ResetToDefault()
    {
        // Hidden first, so the previous outcome is not shown while the load runs.
        ResetResultAvailable = false;
        var res = await _parameterService.LoadDefaultParameterSetOnDevice();
        // On success only the translated confirmation is shown. On failure, ": " and the service's
        // message follow the translated error text.
        ResetResult = res.success ? TranslateManager.Instance["Page_FactoryReset_DeviceReset"] : TranslateManager.Instance["Page_FactoryReset_DeviceResetError"] + ": " + res.message;
        ResetWasSuccessful = res.success;
        // Set last, so when the result becomes available its text and success flag are already
        // current.
        ResetResultAvailable = true;
        if (res.success)
        {
            // Only a successful reset moves on; after a failure the page stays, with the error
            // shown.
            return await StartWithCurrent();
        }
        return Unit.Default;
    }

    private async Task<Unit> StartWithCurrent()
    {
        await _router.MovePageForward();
        return Unit.Default;
    }
}
