/*
 * Exercises navigation and user handling through the hosted app's headless commands. The
 * assertions use page type names, the rendered text, the host's output log and services resolved
 * from the app's container. Most tests first tap SELECT to connect the first sensor. The hover
 * test invokes the touch effects of the app's own views directly on the main thread. The
 * save-prompt theory loads the sensor's parameter set over a separate connection and reads back
 * what the chosen answer left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using JALTETOR.Controls.Header;
using JALTETOR.Controls.Header.Controls;
using JALTETOR.Controls.MainNavigation;
using JALTETOR.Controls.MainNavigation.Controls;
using MenuItemView = JALTETOR.Controls.SubNavigation.Controls.MenuItemView;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Dashboard.Controls;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using Xunit;

namespace JALTETOR.Tests.App
{
    /// <summary>Navigation (tiles, drawer, sub navigation, back, save prompt) and users (login, switch user, logout) at the start.</summary>
    public class NavigationAndUserTests : HostedAppTest
    {
        [Fact]
        public void TileOpensItsTaskAndBackReturnsToTheParents()
        {
            Do("tap SELECT");
            Do("tap Select");
            // The Select tile opens the wizard start page.
            Assert.Equal("WizardStartPage", PageName);
            Do("tap Dashboard");
            Assert.Equal("DashboardPage", PageName);
            // Setup Viewport leads back to the overview and closes the device, so the device
            // manager holds no current device.
            Do("tap Setup Viewport");
            Assert.Equal("DeviceOverviewPage", PageName);
            Assert.Null(Host.Container.Resolve<IDeviceManagerService>().CurrentDevice);
        }

        [Fact]
        public void DrawerAndSubNavigationReachTheirPages()
        {
            Do("tap SELECT");
            Do("tap Select");
            Assert.Contains("Language Settings", Do("tap icon Globe"));
            var drawer = Do("tap icon Tool");
            Assert.Contains("[Maintain]", drawer);
            // The pointer left the header (its dropdown closes) and then the rail (its drawer closes).
            Assert.DoesNotContain("Language Settings", drawer);
            // Tapping another rail icon closes the open drawer again.
            Assert.DoesNotContain("[Maintain]", Do("tap icon Bell"));
            Do("tap icon Tool");
            Do("tap Maintain");
            Assert.Equal("IdentificationPage", PageName);
            Do("tap Factory Reset");
            Assert.Equal("FactoryResetPage", PageName);
        }

        [Fact]
        public void HoverHighlightEndsWhenThePointerLeaves()
        {
            Do("tap SELECT");
            var views = new List<Type>();
            // The two pages together must cover all six view types asserted after the loop.
            foreach (var task in new[] { eTaskId.Dashboard, eTaskId.Identification })
            {
                Show(task);
                Host.RunOnMainThread(() =>
                {
                    // The app's own views with a touch effect that colours their background while the pointer is on them.
                    foreach (var (element, effect) in Descendants(Host.CurrentPage).SelectMany(element => element.Effects.OfType<TouchEffect>().Select(effect => (element, effect))))
                    {
                        var view = Owner(element);
                        // Owner returns null for elements with no app view above them; the header
                        // and the main navigation are skipped, so their hover is not checked here.
                        if (view == null || view is HeaderView || view is MainNavigationView) continue;
                        views.Add(view.GetType());
                        // Entering must colour the background and exiting must restore
                        // Transparent; a view that keeps its colour fails here.
                        effect.OnTouchAction(element, new TouchActionEventArgs(TouchActionType.Entered));
                        Assert.NotEqual(Color.Transparent, view.BackgroundColor);
                        effect.OnTouchAction(element, new TouchActionEventArgs(TouchActionType.Exited));
                        Assert.Equal(Color.Transparent, view.BackgroundColor);
                    }
                });
            }
            // Distinct and sorted by name, so traversal order and repeated views do not matter,
            // but each listed type must occur and no other may.
            Assert.Equal(new[] { typeof(ActionView), typeof(DrawerItemView), typeof(DropdownItemView), typeof(MainTaskView), typeof(MenuItemView), typeof(SubTaskView) },
                views.Distinct().OrderBy(type => type.Name));
        }

        /// <summary>The app's view (not the controls library's) that owns element.</summary>
        private static VisualElement Owner(Element element) =>
            element.GetType().Assembly == typeof(Element).Assembly ? Owner(element.Parent)
            : element.GetType().Assembly == typeof(JALTETOR.App).Assembly ? (VisualElement)element : null;

        /// <summary>
        /// Each row gives slash-separated taps that reach the page, a typed edit, the edited
        /// parameter, the answer to the save prompt and the value expected on the sensor
        /// afterwards.
        /// </summary>
        [Theory]
        [InlineData("Set Up/Set Trigger", "3 20", "AutoTriggerFrameRate", "Yes", "20")]
        [InlineData("Select@3", "Application specific tag MyApp", "ApplicationSpecificTag", "No", "")]
        [InlineData("Set Up/Start with Current", "Location tag Hall 2", "LocationTag", "Yes", "Hall 2")]
        public async Task LeavingWithChangesAsksThenSavesOrDiscardsAndCancelStays(string taps, string edit, string parameterId, string answer, string saved)
        {
            Do("tap SELECT");
            // Splitting on '/' lets one data row hold several taps in order.
            foreach (var tap in taps.Split('/'))
                Do($"tap {tap}");
            var page = PageName;
            Do($"type {edit}");
            Do("tap Dashboard");
            // Leaving with an unsaved edit raises the save action sheet, which the host logs to
            // Output.
            Assert.Contains("ACTION SHEET Save Parameters", Output.ToString());
            // Cancel dismisses the sheet without navigating, so the page stays the one that was
            // edited.
            Do("Cancel");
            Assert.Equal(page, PageName);
            Do("tap Dashboard");
            // Both Yes and No continue to the dashboard; No discards the edit, so its row expects
            // an empty value.
            Do(answer);
            Assert.Equal("DashboardPage", PageName);
            var driver = await Connect(Stereo);
            // The sensor's parameter set is loaded before reading, so the value checked is what
            // the answer saved.
            Assert.True((await driver.LoadParameterSetOnDevice()).state);
            Assert.Equal(saved, $"{await Value(driver, parameterId)}");
            // What the page set for its own view (Device Information shows the left image) is not saved.
            Assert.Equal("DisparityCAndRectified", $"{await Value(driver, "OutputMode")}");
        }

        /// <summary>
        /// Pages that change only their own view settings must not raise the save prompt.
        /// </summary>
        [Fact]
        public void PageSettingsAloneLeaveWithoutAsking()
        {
            Do("tap SELECT");
            Do("tap Select");
            Do("tap Device Information");
            Do("tap Dashboard");
            Assert.Equal("DashboardPage", PageName);
            Do("tap Select");
            // Setup Camera switches the projector on for its disparity view; its picker shows the sensor's own item.
            Assert.Contains("picker: \"Onboard LED\" of", Do("tap Setup Camera"));
            Do("tap Pause");
            Do("tap Dashboard");
            Assert.Equal("DashboardPage", PageName);
            // No navigation in this test may have raised the save sheet.
            Assert.DoesNotContain("ACTION SHEET", Output.ToString());
        }

        [Fact]
        public void SwitchUserLogsInAnotherUserWhoseTilesDiffer()
        {
            Do("tap SELECT");
            Do("tap Username");
            Do("tap Switch User");
            Assert.Equal("LoginPage", PageName);
            // An empty name and an unknown name both leave the login page showing.
            Do("tap Submit");
            Assert.Equal("LoginPage", PageName);
            Do("type Username Nobody");
            Do("tap Submit");
            Assert.Equal("LoginPage", PageName);
            // The user service rejects the unknown name as well, not only the page.
            Assert.False(Host.Container.Resolve<IUserService>().Login("Nobody").Result.success);
            Do("type Username User");
            var page = Do("tap Submit");
            Assert.Equal("DashboardPage", PageName);
            // This user's dashboard disables Set Up but offers Outgoing Data and User, which
            // render without the disabled mark.
            Assert.Contains("[Set Up] (disabled)", page);
            Assert.Contains("[Outgoing Data]\n", page);
            Assert.Contains("[User]\n", page);
        }

        [Fact]
        public void LogoutClosesTheDeviceAndReturnsToTheOverview()
        {
            Do("tap SELECT");
            Do("tap Logout");
            Assert.Equal("DeviceOverviewPage", PageName);
            // Logging out closes the device, leaving the device manager without a current device.
            Assert.Null(Host.Container.Resolve<IDeviceManagerService>().CurrentDevice);
        }
    }
}
