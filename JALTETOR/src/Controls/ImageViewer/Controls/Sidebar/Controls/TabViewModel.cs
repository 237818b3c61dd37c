/*
 * Holds the bindable state of one sidebar tab: its title, position, basic and advanced parameter
 * lists, and active and expanded flags. Each setter returns early when the value is unchanged and
 * otherwise raises change notifications, including for derived properties such as
 * HasAdvancedParameters and TranslateKey. A tab counts as active at construction and after
 * ResetState only when its index is 0, and the toggle command flips IsExpanded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Controls.ImageViewer.Controls.Sidebar.Controls
{
    public class TabViewModel : BaseViewModel
    {
        private readonly ILogger<TabViewModel> _logger;

        private List<ParameterViewModel> _advancedParameters;
        private bool _isActive;
        private bool _isExpanded;
        private List<ParameterViewModel> _basicParameters;
        private int _index;
        private string _title;

        public List<ParameterViewModel> AdvancedParameters
        {
            get => _advancedParameters; 
            set
            {
                // For lists, Equals compares references, so assigning a different list with the
                // same items still raises notifications.
                if (Equals(AdvancedParameters, value)) return;

                _advancedParameters = value;
                // HasAdvancedParameters is computed from this list, so bindings to it must be told
                // to re-read when the list is replaced.
                OnPropertyChanged(nameof(HasAdvancedParameters));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Relevant/Simple parameters, usually shown at the top
        /// </summary>
        public List<ParameterViewModel> BasicParameters
        {
            get => _basicParameters;
            set
            {
                if (Equals(BasicParameters, value)) return;
                
                _basicParameters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed on every read from the current list, so a list of two parameters gives true
        /// and an empty list gives false.
        /// </summary>
        public bool HasAdvancedParameters => AdvancedParameters.Count > 0;
        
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
                RaisePropertyChanged(() => IsActive);
            }
        }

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

        public string Title
        {
            get => _title;
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "color" to "Color"
                // counts as a change.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;

                _title = value;
                // TranslateKey is built from Title, so a title of "Color" makes it
                // "SidebarTab_Color".
                OnPropertyChanged(nameof(TranslateKey));
                OnPropertyChanged();
            }
        }


        public IAsyncCommand ToggleExpandedCommand { get; }
        
        /// <summary>
        /// The current translation key for this tab. Translation keys are a mix of string and values (compositions of the two)
        /// </summary>
        public string TranslateKey => $"SidebarTab_{Title}";


        public TabViewModel(
            string title, int index, 
            List<ParameterViewModel> basicParameters, 
            List<ParameterViewModel> advancedParameters,
            ILogger<TabViewModel> logger = null) 
        {
            // Setting the field directly raises no notification during construction, so the tab at
            // index 0 starts active.
            _isActive = index == 0;
            _logger = logger;
            Title = title;
            Index = index;
            BasicParameters = basicParameters;
            AdvancedParameters = advancedParameters;

            // The command runs ToggleExpandedCommandExecute each time it is executed.
            ToggleExpandedCommand = new AsyncCommand(ToggleExpandedCommandExecute);
        }



        /// <summary>
        /// Reset this tab back to its initial state
        /// </summary>
        public void ResetState()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ResetState));

            // Uses the same rule as the constructor, so only the tab at index 0 becomes active
            // again.
            IsActive = Index == 0;
            IsExpanded =  false;

            _logger?.LogDebug("[{_function_}] - Exit", nameof(ResetState));
        }


        // Private
        private Task<Unit> ToggleExpandedCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ToggleExpandedCommandExecute));
            
            // The flip happens synchronously, and the returned task is already complete with
            // Unit.Default.
            IsExpanded = !IsExpanded;

            _logger?.LogDebug("[{_function_}] - Exit", nameof(ToggleExpandedCommandExecute));
            
            return Task.FromResult(Unit.Default);
        }
    }
}
