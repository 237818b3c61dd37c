/*
 * Combines keyed app state with tracking of the page currently shown. The four object calls pass
 * straight to the wrapped IAppState. SetCurrentContentPage stores each new page, appends its type
 * name to the shared history list, and raises CurrentContentPageChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.UI;
using JALTETOR.Utils.UnitNS;
using JALTETOR.Utils.Xamarin.CurrentPageNS;
using JALTETOR.Utils.Xamarin.NavigationNS;
using Xamarin.Forms;

namespace JALTETOR.Utils.Xamarin.AppStateNS
{
    public interface IXamarinFormsAppState : IAppState, ICurrentPageProvider, IMutableCurrentPageProvider,
        ICurrentPageChangedProvider, ICurrentNavigationProvider
    {
    }

    /// <summary>
    /// The app state together with the page currently shown; pageHistory receives the type name of
    /// each page that becomes current.
    /// </summary>
    public class XamarinFormsAppState : IXamarinFormsAppState
    {
        private readonly IAppState _appState;
        private readonly List<string> _pageHistory;
        private ContentPage _currentContentPage;

        /// <summary>
        /// The list is held by reference, so the caller sees each entry added here.
        /// </summary>
        public XamarinFormsAppState(IAppState appState, List<string> pageHistory)
        {
            _appState = appState;
            _pageHistory = pageHistory;
        }

        public event Action CurrentContentPageChanged;

        public void SetCurrentContentPage(ContentPage page)
        {
            // Setting the same instance again is a no-op: no history entry and no event.
            if (ReferenceEquals(_currentContentPage, page)) return;
            _currentContentPage = page;
            // A null page adds a null entry, since page?.GetType().Name yields null.
            _pageHistory.Add(page?.GetType().Name);
            CurrentContentPageChanged?.Invoke();
        }

        public Task<Unit> PutObject<T>(string key, T value) => _appState.PutObject(key, value);

        public Task<T> GetObject<T>(string key) => _appState.GetObject<T>(key);

        public Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetch) => _appState.GetOrFetchObject(key, fetch);

        public Task<Unit> InvalidateObject<T>(string key) => _appState.InvalidateObject<T>(key);
    }
}
