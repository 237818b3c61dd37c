/*
 * Holds the state of one sidebar tab: its title, position, and active, visible and expanded flags,
 * each raising change notification only when the value differs. The tab at index 0 starts active,
 * and ResetState restores that default and collapses the tab. ToggleExpandedCommand flips the
 * expanded flag synchronously.
 */
using Microsoft.Extensions.Logging;
using JALTETOR.Utils.Commanding;
using System.Threading.Tasks;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls
{
    public class TabViewModel : BaseViewModel
    {

        private readonly ILogger<TabViewModel> _logger;
        private bool _isActive;

        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                // string.Equals compares ordinally and accepts null on either side, so setting the
                // same title again raises nothing.
                if (string.Equals(_title, value)) return;
                _title = value;
                // TranslateKey is computed from Title, so binders are told it changed too; for
                // example, the title "Layers" gives "SidebarTab_Layers".
                OnPropertyChanged(nameof(TranslateKey));
                OnPropertyChanged();
            }
        }

        public IAsyncCommand ToggleExpandedCommand { get; }

        public string TranslateKey => "SidebarTab_" + Title;

        private int _index;
        public int Index
        {
            get => _index;
            set
            {
                if (_index == value) return;
                _index = value;
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                OnPropertyChanged();
                this.RaisePropertyChanged(() => IsActive);
            }
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged();
                this.RaisePropertyChanged(() => IsVisible);
            }
        }

        public TabViewModel(string title, int index,
                            ILogger<TabViewModel> logger = null)
        {
            // The backing field is written directly, so no notification fires during construction;
            // only index 0 starts active.
            _isActive = index == 0;
            // The logger is optional; every log call uses ?. so a null logger just skips logging.
            _logger = logger;

            Title = title;
            Index = index;

            ToggleExpandedCommand = new AsyncCommand(ToggleExpandedCommandExecute);
        }

        public void ResetState()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ResetState));
            // After a reset, only the tab whose Index is 0 is active, whatever was active before.
            IsActive = Index == 0;
            IsExpanded = false;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(ResetState));
        }

        private Task<Unit> ToggleExpandedCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ToggleExpandedCommandExecute));
            IsExpanded = !IsExpanded;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(ToggleExpandedCommandExecute));
            // The toggle finishes synchronously, so an already completed task is returned.
            return Task.FromResult(Unit.Default);
        }
    }
}
