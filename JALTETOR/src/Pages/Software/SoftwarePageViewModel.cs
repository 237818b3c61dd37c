/*
 * Exposes the running application's product version, a separately settable "since" text and three
 * asynchronous commands to a page. The constructor wraps each private handler in an AsyncCommand,
 * and every handler returns an already completed Task carrying Unit.Default.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
namespace JALTETOR.Pages.Software;
public class SoftwarePageViewModel : BasePageViewModel
{
	public IAsyncCommand CheckSoftwareUpdateCommand { get; }
	/// <summary>
	/// Not cached: each read looks up the entry assembly's file and reads its ProductVersion again.
	/// </summary>
	public string CurrentVersion => FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly()!.Location).ProductVersion!.ToString();
	public string CurrentVersionSince
	{
		get => currentVersionSince;
		set
		{
			// An ordinal comparison skips OnPropertyChanged when identical text is assigned, so
			// bindings are not refreshed needlessly.
			if(string.Equals(currentVersionSince, value, StringComparison.Ordinal)) return;
			currentVersionSince = value;
			OnPropertyChanged();
		}
	}
	public IAsyncCommand UpdateSoftwareCommand { get; }
	public IAsyncCommand CopyVersionCommand { get; }

	string currentVersionSince = "456";

	/// <summary>
	/// The logger is optional; every log call uses the null-conditional operator, so passing null
	/// turns logging off.
	/// </summary>
	public SoftwarePageViewModel(BasePageVMDependencies basePageVmDependencies, ILogger<SoftwarePageViewModel>? logger = null)
		: base(basePageVmDependencies, true, logger)
	{
		CheckSoftwareUpdateCommand = new AsyncCommand(CheckSoftwareUpdateCommandExecute);
		UpdateSoftwareCommand = new AsyncCommand(UpdateSoftwareCommandExecute);
		CopyVersionCommand = new AsyncCommand(CopyVersionCommandExecute);
	}

	Task<Unit> CheckSoftwareUpdateCommandExecute()
	{
		_logger?.LogDebug("[{_function_}] - Enter", nameof(CheckSoftwareUpdateCommandExecute));
		_logger?.LogDebug("[{_function_}] - Exit", nameof(CheckSoftwareUpdateCommandExecute));
		return Task.FromResult(Unit.Default);
	}

	Task<Unit> UpdateSoftwareCommandExecute()
	{
		_logger?.LogDebug("[{_function_}] - Enter", nameof(UpdateSoftwareCommandExecute));
		_logger?.LogDebug("[{_function_}] - Exit", nameof(UpdateSoftwareCommandExecute));
		return Task.FromResult(Unit.Default);
	}

	Task<Unit> CopyVersionCommandExecute()
	{
		return Task.FromResult(Unit.Default);
	}
}
