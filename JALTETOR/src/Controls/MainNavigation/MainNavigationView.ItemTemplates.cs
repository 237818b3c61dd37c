/*
 * Builds the data templates for the navigation's menu and drawer lists. Each template creates a
 * new item view for every bound item and binds its icon, active state and visibility to the item's
 * Icon, IsActive and IsEnabled. Drawer items also bind their link to GoToPageCommand and their
 * text through a translation converter found by name in resources.
 */
using JALTETOR.Controls.MainNavigation.Controls;
using JALTETOR.Helper;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace JALTETOR.Controls.MainNavigation {
  public partial class MainNavigationView : ContentView {

    private DataTemplate CreateMenuItemTemplate() {
      return new DataTemplate(() => {
        MenuItemView menuItem = new MenuItemView();
        menuItem.SetBinding(MenuItemView.IconProperty, "Icon");
        menuItem.SetBinding(MenuItemView.IsActiveProperty, "IsActive");
        menuItem.SetBinding(VisualElement.IsVisibleProperty, "IsEnabled");
        return menuItem;
      });
    }

    private DataTemplate CreateDrawerItemTemplate() {
      return new DataTemplate(() => {
        DrawerItemView drawerItem = new DrawerItemView();
        drawerItem.SetBinding(DrawerItemView.IconProperty, "Icon");
        drawerItem.SetBinding(DrawerItemView.IsActiveProperty, "IsActive");
        drawerItem.SetBinding(DrawerItemView.LinkProperty, "GoToPageCommand");
        drawerItem.SetBinding(VisualElement.IsVisibleProperty, "IsEnabled");
        // The second binding reads an indexer on TranslateManager.Instance, so the text is
        // converted again whenever that source reports a change, not only when TranslateKey
        // changes.
        drawerItem.SetBinding(DrawerItemView.TextProperty, new MultiBinding {
          Converter = FindTranslateMultiConverter(),
          Bindings = {
            new Binding("TranslateKey"),
            new Binding("[LocalizationTrigger]", source: TranslateManager.Instance)
          }
        });
        return drawerItem;
      });
    }

    private IMultiValueConverter FindTranslateMultiConverter() {
      // Resources on the view take precedence over application resources. A resource of another
      // type gives null, and null is also returned when neither defines it.
      if (Resources != null && Resources.TryGetValue("TranslateMultiConverter", out object converter)) {
        return converter as IMultiValueConverter;
      }

      if (Application.Current?.Resources != null
          && Application.Current.Resources.TryGetValue("TranslateMultiConverter", out converter)) {
        return converter as IMultiValueConverter;
      }

      return null;
    }
  }
}
