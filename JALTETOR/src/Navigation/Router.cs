/*
 * Builds a fixed tree of RouterElements once, then navigates it with two parallel lists. _path
 * holds the tasks shown one above another, and _pages holds the BasePage shown for each task at
 * the same index; after each public call both lists have the same count. Every move looks up a
 * task id by a depth-first search from the root, steps down to the first element that has a page,
 * trims the lists, and pushes onto or pops from the main page's Xamarin.Forms navigation stack.
 * After each change to the path, UpdateActive marks the top task and its Parent chain as active
 * across the whole tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Resources;
using JALTETOR.Utils.UnitNS;
using Xamarin.Forms;

namespace JALTETOR.Navigation
{
    /// <summary>
    /// Navigation over the task tree. The path holds the tasks shown one above the other (the
    /// device overview first); going down pushes a task, moving to a different task replaces the
    /// last one, going up pops it. Each task is shown by the BasePage registered under its ePage.
    /// </summary>
    public class Router : IRouter
    {
        private readonly ILifetimeScope _lifetimeScope;
        /// <summary>
        /// Root of the tree (the device overview); every lookup by id searches from here.
        /// </summary>
        private readonly RouterElement _root;
        /// <summary>
        /// The three group elements are kept so the task list properties can read their children
        /// directly.
        /// </summary>
        private readonly RouterElement _mainTasks;
        private readonly RouterElement _subTasks;
        private readonly RouterElement _metaTasks;
        /// <summary>
        /// Entry 0 is the root page once something is shown, and the last entry is the task on top.
        /// </summary>
        private readonly List<RouterElement> _path = new List<RouterElement>();
        private readonly List<BasePage> _pages = new List<BasePage>();

        public Router(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;

            // Elements with ePage.Undefined are groups without a page of their own; WithPage
            // replaces them with their first descendant that has one, e.g. SetUp becomes
            // WizardStart. Many leaves share ViewerTaskPage, so moving between them reuses one
            // page instance (see Show).
            _mainTasks = new RouterElement(eElements.Navigation, eTaskId.MainTasks, ePage.Undefined, null,
                new RouterElement(eElements.MainTask, eTaskId.SetUp, ePage.Undefined, Icons.Settings,
                    Leaf(eTaskId.WizardStart, ePage.WizardStartPage),
                    Leaf(eTaskId.DeviceInformation, ePage.DeviceInformationPage),
                    Leaf(eTaskId.SetupCamera, ePage.ViewerTaskPage),
                    Leaf(eTaskId.AdjustCamera, ePage.ViewerTaskPage),
                    Leaf(eTaskId.Show3DData, ePage.ViewerTaskPage),
                    Leaf(eTaskId.SelectJob, ePage.ViewerTaskPage),
                    Leaf(eTaskId.SetTrigger, ePage.ViewerTaskPage),
                    Leaf(eTaskId.SetViewport, ePage.ViewerTaskPage),
                    Leaf(eTaskId.ImproveData, ePage.ViewerTaskPage),
                    Leaf(eTaskId.CheckResults, ePage.ViewerTaskPage),
                    Leaf(eTaskId.Measurement, ePage.ViewerTaskPage),
                    Leaf(eTaskId.Filter, ePage.ViewerTaskPage),
                    Leaf(eTaskId.OutputFormat, ePage.ViewerTaskPage)),
                new RouterElement(eElements.MainTask, eTaskId.Monitor, ePage.Undefined, Icons.Monitor,
                    Leaf(eTaskId.Summary, ePage.ViewerTaskPage),
                    Leaf(eTaskId.MonitorApplication, ePage.ViewerTaskPage),
                    Leaf(eTaskId.ImproveQuality, ePage.ViewerTaskPage),
                    Leaf(eTaskId.ImprovePerformance, ePage.ViewerTaskPage)),
                new RouterElement(eElements.MainTask, eTaskId.Maintain, ePage.Undefined, Icons.Tool,
                    Leaf(eTaskId.Identification, ePage.IdentificationPage),
                    Leaf(eTaskId.FirmwareUpdate, ePage.FirmwareUpdatePage),
                    Leaf(eTaskId.FactoryReset, ePage.FactoryResetPage),
                    Leaf(eTaskId.Developer, ePage.ViewerTaskPage)));
            _subTasks = new RouterElement(eElements.Navigation, eTaskId.SubTasks, ePage.Undefined, null,
                new RouterElement(eElements.SubTask, eTaskId.ExploreDevice, ePage.Undefined, Icons.Search,
                    Leaf(eTaskId.Viewer, ePage.ViewerTaskPage)),
                new RouterElement(eElements.SubTask, eTaskId.TransferConfiguration, ePage.Undefined, Icons.Share2,
                    Leaf(eTaskId.TransferAll, ePage.TransferAllPage)),
                new RouterElement(eElements.SubTask, eTaskId.CheckConnectivity, ePage.Undefined, Icons.Wifi,
                    Leaf(eTaskId.NetworkSettings, ePage.NetworkSettingsPage)));
            _metaTasks = new RouterElement(eElements.Navigation, eTaskId.MetaTasks, ePage.Undefined, null,
                new RouterElement(eElements.MetaTask, eTaskId.About, ePage.Undefined, Icons.Info,
                    Leaf(eTaskId.Software, ePage.SoftwarePage),
                    Leaf(eTaskId.Legal, ePage.LegalPage)));
            // Pages without sub navigation carry the back button in their header (GoBackButtonContent).
            _root = new RouterElement(eElements.Navigation, eTaskId.DeviceOverview, ePage.DeviceOverviewPage, null,
                new RouterElement(eElements.GoBackButtonContent, eTaskId.AddDevice, ePage.AddDevicePage, null),
                new RouterElement(eElements.GoBackButtonContent, eTaskId.Login, ePage.LoginPage, null),
                new RouterElement(eElements.GoBackButtonContent, eTaskId.Dashboard, ePage.DashboardPage, Icons.Home,
                    _mainTasks, _subTasks, _metaTasks));
        }

        public IRouterElement CurrentPage => _path.LastOrDefault();
        /// <summary>
        /// Parent in the tree, e.g. SetUp for WizardStart, which may differ from
        /// CurrentNavigationParentPage, the entry below the top of the path.
        /// </summary>
        public IRouterElement CurrentParentPage => _path.LastOrDefault()?.Parent;
        public bool CurrentPageHasParentPage => CurrentParentPage != null;
        /// <summary>
        /// For the path [DeviceOverview, Dashboard, WizardStart] this gives Dashboard.
        /// </summary>
        public IRouterElement CurrentNavigationParentPage => _path.Count > 1 ? _path[_path.Count - 2] : null;
        public bool CurrentPageHasNavigationParentPage => _path.Count > 1;
        public bool CurrentPageHasNextElement => Sibling(1) != null;
        public bool CurrentPageHasPreviousElement => Sibling(-1) != null;
        public DeviceModel.Sensortype CurrentSensortype { get; set; }

        /// <summary>
        /// Each call builds a new list, but the elements in it are the tree's own objects.
        /// </summary>
        public List<IRouterElement> MainTaskList => _mainTasks.Children.ToList<IRouterElement>();
        public List<IRouterElement> SubTaskList => _subTasks.Children.ToList<IRouterElement>();
        public List<IRouterElement> MetaTaskList => _metaTasks.Children.ToList<IRouterElement>();

        /// <summary>
        /// An unknown id gives an empty list, not null.
        /// </summary>
        public List<IRouterElement> TaskList(eTaskId taskId)
            => Find(_root, taskId)?.Children.ToList<IRouterElement>() ?? new List<IRouterElement>();

        /// <summary>
        /// Group children resolve to their first descendant with a page: for Dashboard, MainTasks
        /// leads to SetUp and then WizardStart. Gives null when the id is unknown or no child has a
        /// page.
        /// </summary>
        public IRouterElement GetFirstChildElement(eTaskId id)
            => Find(_root, id)?.Children.Select(WithPage).FirstOrDefault(element => element != null);

        public async Task<Unit> GoToRootPage()
        {
            // With nothing shown yet, the root page is pushed as the first entry.
            if (_path.Count == 0)
                return await GoPageDown(_root.Id);

            // Keeps only entry 0, the root, in both lists; PopToRootAsync then brings the Forms
            // stack down to its first page.
            _path.RemoveRange(1, _path.Count - 1);
            _pages.RemoveRange(1, _pages.Count - 1);
            UpdateActive();
            await Navigation.PopToRootAsync(false);
            return Unit.Default;
        }

        /// <summary>
        /// Leaving asks whether changed parameters are saved (cancel stays), or saves them without
        /// asking when saveWithoutDialog is set.
        /// </summary>
        public async Task<Unit> GoPageUp(bool saveWithoutDialog = false)
        {
            // The root page is never popped.
            if (_path.Count < 2) return Unit.Default;

            // The top page decides whether leaving goes ahead: a false result from ShowSavePage
            // (cancel) leaves the path, the pages and the stack unchanged.
            var page = _pages[_pages.Count - 1];
            if (saveWithoutDialog)
                await page.SaveWithoutDialog();
            else if (!await page.ShowSavePage())
                return Unit.Default;

            // The lists are trimmed before PopAsync, so the active flags and CurrentPage already
            // describe the new top while the pop runs.
            _path.RemoveAt(_path.Count - 1);
            _pages.RemoveAt(_pages.Count - 1);
            UpdateActive();
            await Navigation.PopAsync(false);
            return Unit.Default;
        }

        /// <summary>
        /// A task without a page of its own shows its first child that has one.
        /// </summary>
        public async Task<Unit> GoPageDown(eTaskId id = eTaskId.Undefined)
        {
            // With the default id Undefined, no element in the tree matches, so nothing is shown.
            var element = WithPage(Find(_root, id));
            // keep = _path.Count keeps the whole path and puts the element on top of it.
            if (element != null)
                await Show(element, _path.Count);
            return Unit.Default;
        }

        public Task<Unit> MovePageBackward() => MoveToSibling(-1);

        public Task<Unit> MovePageForward() => MoveToSibling(1);

        /// <summary>
        /// The element replaces the top of the path; Max keeps keep at 0 on an empty path, where
        /// the element becomes the first entry.
        /// </summary>
        public async Task<Unit> MoveToDifferentTask(eTaskId id)
        {
            var element = WithPage(Find(_root, id));
            if (element != null)
                await Show(element, System.Math.Max(_path.Count - 1, 0));
            return Unit.Default;
        }

        /// <summary>
        /// Read on each use, so it always refers to the current MainPage.
        /// </summary>
        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        private static RouterElement Leaf(eTaskId id, ePage page) => new RouterElement(eElements.Task, id, page, null);

        /// <summary>
        /// Pre-order depth-first search: the element itself is checked first, then its children in
        /// order, and the first match wins. Gives null when the id does not occur.
        /// </summary>
        private static RouterElement Find(RouterElement element, eTaskId id)
        {
            if (element.Id == id) return element;
            return element.Children.Select(child => Find(child, id)).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Gives the element itself when it has a page, else the first descendant with one in
        /// depth-first order; gives null for null input or a subtree without pages.
        /// </summary>
        private static RouterElement WithPage(RouterElement element)
        {
            if (element == null || element.Type != ePage.Undefined) return element;
            return element.Children.Select(WithPage).FirstOrDefault(child => child != null);
        }

        /// <summary>
        /// Neighbour of the top element among its parent's children. Gives null on an empty path,
        /// for an element without a parent, or past either end. Example: with Summary (index 0
        /// under Monitor) on top, offset 1 gives MonitorApplication and offset -1 gives null.
        /// </summary>
        private RouterElement Sibling(int offset)
        {
            var current = _path.LastOrDefault();
            var siblings = current?.Parent?.Children;
            if (siblings == null) return null;
            var index = siblings.IndexOf(current) + offset;
            return index >= 0 && index < siblings.Count ? siblings[index] : null;
        }

        private async Task<Unit> MoveToSibling(int offset)
        {
            var sibling = Sibling(offset);
            // Goes through MoveToDifferentTask, so the sibling replaces the top entry instead of
            // being pushed above it.
            return sibling == null ? Unit.Default : await MoveToDifferentTask(sibling.Id);
        }

        /// <summary>
        /// Shows element above the first "keep" tasks of the path. When it replaces a task shown by
        /// the same kind of page, that page stays and only changes its task.
        /// </summary>
        private async Task Show(RouterElement element, int keep)
        {
            // Reuse applies only when the top entry is replaced and the new task has the same
            // ePage, e.g. SetupCamera to AdjustCamera. On an empty path keep is 0 and Count - 1 is
            // -1, so _path[keep] is never read.
            if (keep == _path.Count - 1 && _path[keep].Type == element.Type)
            {
                // The page gets OnLeaving with the old id, then a new PageId, then OnReappearing
                // with the new id; the Forms stack is not touched.
                var shownPage = _pages[keep];
                shownPage.OnLeaving(_path[keep].Id);
                _path[keep] = element;
                shownPage.PageId = element.Id;
                UpdateActive();
                shownPage.OnReappearing(element.Id);
                return;
            }

            // Taken before the lists are trimmed: every stack page that is not one of the first
            // keep pages, including pages the router does not track.
            var replaced = Navigation.NavigationStack.Where(shown => !_pages.Take(keep).Contains(shown)).ToList();
            _path.RemoveRange(keep, _path.Count - keep);
            _pages.RemoveRange(keep, _pages.Count - keep);
            _path.Add(element);
            UpdateActive();
            // The page is made once the path holds its task: its view models read titles and parents on creation.
            var page = _lifetimeScope.ResolveKeyed<BasePage>(element.Type);
            page.PageId = element.Id;
            _pages.Add(page);

            // The new page is pushed first, and the replaced pages are then removed from beneath
            // it.
            await Navigation.PushAsync(page, false);
            // Pages of replaced tasks (and the splash page) leave the navigation stack.
            foreach (var shown in replaced)
                Navigation.RemovePage(shown);
        }

        /// <summary>
        /// Collects the top element and its chain of Parent links, then walks the whole tree and
        /// sets IsActive true only for those elements. For example, with WizardStart on top, the
        /// chain runs through SetUp, MainTasks and Dashboard up to DeviceOverview.
        /// </summary>
        private void UpdateActive()
        {
            var active = new HashSet<RouterElement>();
            for (var element = _path.LastOrDefault(); element != null; element = element.Parent)
                active.Add(element);
            SetActive(_root, active);
        }

        private static void SetActive(RouterElement element, HashSet<RouterElement> active)
        {
            element.IsActive = active.Contains(element);
            element.Children.ForEach(child => SetActive(child, active));
        }
    }
}
