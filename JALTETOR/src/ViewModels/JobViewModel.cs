namespace JALTETOR.ViewModels
{
    /// <summary>
    /// A job of the device as a list shows it.
    /// </summary>
    public class JobViewModel : BaseViewModel
    {
    }
}
