using JALTETOR.Helper;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePage : ContentPage
    {
        public static readonly BindableProperty PageContentProperty = BindableProperty.Create(nameof(PageContent), typeof(object), typeof(BasePage));

        public Model.Services.eTaskId PageId
        {
            get { return _pageId; }
            set
            {
                if (_pageId == value) return;

                _pageId = value;
                OnPropertyChanged(nameof(PageId));
            }
        }
        /// <summary>
        /// Undefined until the page is given an id; the save prompt then checks SetupModified.
        /// </summary>
        private Model.Services.eTaskId _pageId = Model.Services.eTaskId.Undefined;

        private readonly BasePageViewModel _viewModel;

        public BasePage(BasePageViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            BindingContext = viewModel;
        }

        public object PageContent
        {
            get => GetValue(PageContentProperty);
            set
            {
                if (Equals(PageContent, value)) return;

                SetValue(PageContentProperty, value);
                OnPropertyChanged(nameof(PageContent));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The shell hooks run first, then the page hooks, then OnReappearing with this page's
            // id.
            _viewModel.OnAppearingShell();
            _viewModel.OnAppearing();
            _viewModel.OnReappearing(PageId);
        }

        protected override void OnDisappearing()
        {
            // OnLeaving runs before base.OnDisappearing and the shell teardown, so the view model
            // still sees this page's PageId as the active page.
            _viewModel.OnLeaving(PageId);
            base.OnDisappearing();
            _viewModel.OnDisappearingShell();
            _viewModel.OnDisappearing();
        }

        public void OnReappearing(Model.Services.eTaskId id)
        {
            _viewModel.OnReappearing(id);
        }

        public void OnLeaving(Model.Services.eTaskId id)
        {
            _viewModel.OnLeaving(id);
        }

        public async Task<bool> ShowSavePage()
        {
            // Every page checks and saves the setup set (the current set also holds what the
            // viewer writes for itself, such as the trigger, the output mode and the page's
            // lighting). With nothing modified, leaving goes ahead without a prompt.
            if (_viewModel.ParameterService.SetupModified == false)
                return true;

            // The 3D view is hidden while the action sheet is open and shown again afterwards,
            // whatever the user picks.
            _viewModel.ImageDataViewModel.Set3DVisibility(false);
            var yes = TranslateManager.Instance["Dialog_Yes"];
            var no = TranslateManager.Instance["Dialog_No"];
            var cancel = TranslateManager.Instance["Dialog_Cancel"];
            var action = await DisplayActionSheet(TranslateManager.Instance["Dialog_SaveParameters_Title"], null, null,
                    new string[] { yes, no, cancel });
            _viewModel.ImageDataViewModel.Set3DVisibility(true);

            // A null result (sheet dismissed) matches none of the choices, so the changes stay as
            // they are and true is still returned.
            if (action == cancel)
                return false;
            else if (action == yes)
                await _viewModel.ParameterService.SaveParameters(Model.Models.Parameter.eParameterSet.Setup);
            else if (action == no)
                await _viewModel.ParameterService.Cancel();
            return true;
        }

        /// <summary>
        /// Saves the same set that ShowSavePage would choose, even when nothing is modified, and
        /// returns only the success flag.
        /// </summary>
        public async Task<bool> SaveWithoutDialog()
        {
            var res = await _viewModel.ParameterService.SaveParameters(Model.Models.Parameter.eParameterSet.Setup);
            return res.success;
        }
    }
}
