/*
 * A node of the navigation tree. On construction it sets itself as Parent of each child and hands
 * its tap to whatever handler subscribes to GoToPageAsync, passing its own Id. Image, IsEnabled
 * and IsActive raise change notifications for bindings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;

namespace JALTETOR.Navigation
{
    /// <summary>
    /// One task of the router's tree: its id, the page that shows it (ePage.Undefined for a task
    /// that only groups others) and its children. Texts come from "NavigationItem_{Id}".
    /// </summary>
    public class RouterElement : BaseViewModel, IRouterElement
    {
        private string _image;
        private bool _isEnabled = true;
        private bool _isActive;

        public RouterElement(eElements name, eTaskId id, ePage type, string icon, params RouterElement[] children)
        {
            Name = name;
            Id = id;
            Type = type;
            Icon = icon;
            // Copies the params array into a new list; with no children passed, the list is empty,
            // not null.
            Children = new List<RouterElement>(children);
            // Back-links each child; a child passed to two parents keeps the later one as Parent.
            foreach (var child in Children)
                child.Parent = this;
            // The tap is handed to whoever navigates (main or sub navigation).
            GoToPageCommand = new AsyncCommand(() => GoToPageAsync?.Invoke(Id) ?? Task.FromResult(Unit.Default));
        }

        public RouterElement Parent { get; private set; }

        public List<RouterElement> Children { get; }

        public eElements Name { get; set; }
        public eTaskId Id { get; set; }
        public ePage Type { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Interpolating an enum uses its member name, not its number.
        /// </summary>
        public string TranslateKey => $"NavigationItem_{Id}";
        public string TranslateDescriptionKey => $"NavigationItem_{Id}_Description";

        public string Image
        {
            get => _image;
            set
            {
                if (_image == value) return;
                _image = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged();
                // IsDisabled is derived from IsEnabled, so its change must be announced here or
                // bindings to it go stale.
                OnPropertyChanged(nameof(IsDisabled));
            }
        }

        public bool IsDisabled => !IsEnabled;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When several handlers subscribe, the command awaits only the task returned by the last
        /// one.
        /// </summary>
        public event Func<eTaskId, Task<Unit>> GoToPageAsync;

        public IAsyncCommand GoToPageCommand { get; }
    }
}
