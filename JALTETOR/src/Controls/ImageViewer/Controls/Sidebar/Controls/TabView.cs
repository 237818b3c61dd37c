namespace JALTETOR.Controls.ImageViewer.Controls.Sidebar.Controls
{
    /// <summary>
    /// The sidebar's tab: the same view as the image bar's tab.
    /// </summary>
    public class TabView : ImageBar.Controls.TabView
    {
    }
}
