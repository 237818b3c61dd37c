/*
 * Builds the view in code: styles first, then a narrow icon column and a hover-shown drawer
 * listing the same tasks, plus a lock overlay.
 */
using System.Collections.Generic;
using JALTETOR.Controls.MainNavigation.Controls;
using JALTETOR.Helper;
using JALTETOR.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.MainNavigation
{
    public partial class MainNavigationView : ContentView
    {
        private Grid MainNavigationViewContainer;

        /// <summary>
        /// Each style must be added before it is looked up, because Resource checks this view, then
        /// the application, and otherwise throws.
        /// </summary>
        private void InitializeComponent()
        {
            object Resource(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            BindingBase Translate(string text)
            {
                return new TranslateExtension { Text = text }.ProvideValue(null);
            }

            Binding ImageBinding(string path, string fileName)
            {
                return new Binding(path, converter: (IValueConverter)Resource("ImagePathConverter"), converterParameter: fileName);
            }

            var container = new Grid();
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("MainNavigationViewContainer", container);
            if (container.StyleId == null)
                container.StyleId = "MainNavigationViewContainer";
            MainNavigationViewContainer = container;

            var resources = new ResourceDictionary();
            Resources = resources;

            // Layout
            resources.Add("Layout", new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 48d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource("GrayWhite5") }
                }
            });

            // ReducedLayout
            resources.Add("ReducedLayout", new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 48d }
                }
            });

            // Logo
            resources.Add("Logo", new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 48d }
                }
            });

            // Menu
            resources.Add("Menu", new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 8) }
                }
            });

            // EndMenu
            resources.Add("EndMenu", new Style(typeof(StackLayout))
            {
                BasedOn = (Style)Resource("Menu"),
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.EndAndExpand }
                }
            });

            // Divider
            resources.Add("Divider", new Style(typeof(BoxView))
            {
                BasedOn = (Style)Resource("DividerHorizontal"),
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(8) }
                }
            });

            // Drawer
            var drawerCollapsedTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("ShowMainNavigationControls"),
                Value = "False",
                Setters =
                {
                    new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0, 0, 256, 1) }
                }
            };
            var drawerExpandedTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("ShowMainNavigationControls"),
                Value = "True",
                Setters =
                {
                    new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0, 0, 308, 1) }
                }
            };
            resources.Add("Drawer", new Style(typeof(StackLayout))
            {
                Triggers = { drawerCollapsedTrigger, drawerExpandedTrigger },
                Setters =
                {
                    new Setter { Property = AbsoluteLayout.LayoutFlagsProperty, Value = AbsoluteLayoutFlags.HeightProportional },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#1E1E1E") },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });

            // DrawerHeader
            resources.Add("DrawerHeader", new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 49d }
                }
            });

            // DrawerHeadlineContainer
            resources.Add("DrawerHeadlineContainer", new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Grid.RowDefinitionsProperty,
                        Value = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = GridLength.Star },
                            new RowDefinition { Height = GridLength.Auto }
                        }
                    },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8, 0) }
                }
            });

            // DrawerHeadline
            resources.Add("DrawerHeadline", new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 12) },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 192d },
                    new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit }
                }
            });

            // MenuItemTemplate
            resources.Add("MenuItemTemplate", CreateMenuItemTemplate());

            // DrawerItemTemplate
            resources.Add("DrawerItemTemplate", CreateDrawerItemTemplate());

            Resources = resources;

            // MAIN CONTENT
            container.Style = (Style)Resource("Layout");

            var reducedLayout = new StackLayout { Style = (Style)Resource("ReducedLayout") };

            var reducedLogo = new Image();
            reducedLogo.SetBinding(Image.SourceProperty, ImageBinding(".", "logoIcon.png"));
            reducedLogo.Style = (Style)Resource("Logo");
            reducedLayout.Children.Add(reducedLogo);

            var reducedMenus = new StackLayout();
            reducedMenus.SetValue(View.MarginProperty, new Thickness(0, 1, 0, 0));
            reducedMenus.SetBinding(VisualElement.IsVisibleProperty, "IsLoggedIn");

            var reducedMainTasks = new StackLayout();
            reducedMainTasks.SetBinding(BindableLayout.ItemsSourceProperty, "MainTasks");
            reducedMainTasks.SetValue(BindableLayout.ItemTemplateProperty, Resource("MenuItemTemplate"));
            reducedMainTasks.Style = (Style)Resource("Menu");
            reducedMenus.Children.Add(reducedMainTasks);

            reducedMenus.Children.Add(new BoxView { Style = (Style)Resource("Divider") });

            var reducedSubTasks = new StackLayout();
            reducedSubTasks.SetBinding(BindableLayout.ItemsSourceProperty, "SubTasks");
            reducedSubTasks.SetValue(BindableLayout.ItemTemplateProperty, Resource("MenuItemTemplate"));
            reducedSubTasks.Style = (Style)Resource("Menu");
            reducedMenus.Children.Add(reducedSubTasks);

            reducedMenus.Children.Add(new BoxView { Style = (Style)Resource("Divider") });

            var reducedLogoutMenu = new StackLayout { Style = (Style)Resource("Menu") };
            var reducedLogout = new MenuItemView();
            reducedLogout.SetValue(MenuItemView.IconProperty, Icons.LogOut);
            reducedLogoutMenu.Children.Add(reducedLogout);
            reducedMenus.Children.Add(reducedLogoutMenu);

            reducedLayout.Children.Add(reducedMenus);

            var reducedMetaTasks = new StackLayout();
            reducedMetaTasks.SetBinding(BindableLayout.ItemsSourceProperty, "MetaTasks");
            reducedMetaTasks.SetValue(BindableLayout.ItemTemplateProperty, Resource("MenuItemTemplate"));
            reducedMetaTasks.Style = (Style)Resource("EndMenu");
            reducedLayout.Children.Add(reducedMetaTasks);

            container.Children.Add(reducedLayout);

            // Drawer
            var drawerLayout = new AbsoluteLayout();

            var drawer = new StackLayout { Style = (Style)Resource("Drawer") };
            drawer.SetBinding(VisualElement.IsVisibleProperty, "IsHovered");

            var drawerHeader = new StackLayout { Style = (Style)Resource("DrawerHeader") };

            var drawerLogo = new Image();
            drawerLogo.SetBinding(Image.SourceProperty, ImageBinding(".", "logoIcon.png"));
            drawerLogo.Style = (Style)Resource("Logo");
            drawerHeader.Children.Add(drawerLogo);

            var drawerHeadlineContainer = new Grid { Style = (Style)Resource("DrawerHeadlineContainer") };

            var drawerHeadlineRow = new StackLayout();
            drawerHeadlineRow.SetValue(Grid.RowProperty, 0);
            drawerHeadlineRow.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            drawerHeadlineRow.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            drawerHeadlineRow.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
            drawerHeadlineRow.SetValue(StackLayout.SpacingProperty, 0d);
            drawerHeadlineRow.SetValue(View.MarginProperty, new Thickness(0));

            var drawerHeadline = new Image();
            drawerHeadline.SetBinding(Image.SourceProperty, ImageBinding(".", "logoText.png"));
            drawerHeadline.Style = (Style)Resource("DrawerHeadline");
            drawerHeadlineRow.Children.Add(drawerHeadline);
            drawerHeadlineContainer.Children.Add(drawerHeadlineRow);

            var drawerHeadlineDivider = new BoxView { Style = (Style)Resource("DividerHorizontal") };
            drawerHeadlineDivider.SetValue(Grid.RowProperty, 1);
            drawerHeadlineContainer.Children.Add(drawerHeadlineDivider);

            drawerHeader.Children.Add(drawerHeadlineContainer);
            drawer.Children.Add(drawerHeader);

            var drawerMenus = new StackLayout();
            drawerMenus.SetBinding(VisualElement.IsVisibleProperty, "IsLoggedIn");

            var drawerMainTasks = new StackLayout();
            drawerMainTasks.SetBinding(BindableLayout.ItemsSourceProperty, "MainTasks");
            drawerMainTasks.SetValue(BindableLayout.ItemTemplateProperty, Resource("DrawerItemTemplate"));
            drawerMainTasks.Style = (Style)Resource("Menu");
            drawerMenus.Children.Add(drawerMainTasks);

            drawerMenus.Children.Add(new BoxView { Style = (Style)Resource("Divider") });

            var drawerSubTasks = new StackLayout();
            drawerSubTasks.SetBinding(BindableLayout.ItemsSourceProperty, "SubTasks");
            drawerSubTasks.SetValue(BindableLayout.ItemTemplateProperty, Resource("DrawerItemTemplate"));
            drawerSubTasks.Style = (Style)Resource("Menu");
            drawerMenus.Children.Add(drawerSubTasks);

            drawerMenus.Children.Add(new BoxView { Style = (Style)Resource("Divider") });

            var drawerLogoutMenu = new StackLayout { Style = (Style)Resource("Menu") };
            var drawerLogout = new DrawerItemView();
            drawerLogout.SetValue(DrawerItemView.IconProperty, Icons.LogOut);
            drawerLogout.SetBinding(DrawerItemView.TextProperty, Translate("NavigationItem_Logout"));
            drawerLogout.SetBinding(DrawerItemView.LinkProperty, "LogoutCommand");
            drawerLogoutMenu.Children.Add(drawerLogout);
            drawerMenus.Children.Add(drawerLogoutMenu);

            drawer.Children.Add(drawerMenus);

            var drawerMetaTasks = new StackLayout();
            drawerMetaTasks.SetBinding(BindableLayout.ItemsSourceProperty, "MetaTasks");
            drawerMetaTasks.SetValue(BindableLayout.ItemTemplateProperty, Resource("DrawerItemTemplate"));
            drawerMetaTasks.Style = (Style)Resource("EndMenu");
            drawer.Children.Add(drawerMetaTasks);

            drawerLayout.Children.Add(drawer);
            container.Children.Add(drawerLayout);

            // Lock overlay
            var overlay = new BoxView { Style = (Style)Resource("GridOverlay") };
            overlay.SetBinding(VisualElement.IsVisibleProperty, "App.IsLocked");
            container.Children.Add(overlay);

            SetValue(ContentProperty, container);
        }
    }
}
