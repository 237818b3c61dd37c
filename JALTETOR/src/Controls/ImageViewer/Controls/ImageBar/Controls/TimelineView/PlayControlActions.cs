namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls.TimelineView
{
    /// <summary>
    /// The timeline buttons passed to TimelineViewModel.ActionCommand.
    /// </summary>
    public enum PlayControlActions
    {
        Play,
        Backward,
        Forward
    }
}
