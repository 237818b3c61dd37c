namespace JALTETOR.ViewModels
{
    /// <summary>
    /// A job template as a list shows it.
    /// </summary>
    public class TemplateViewModel : BaseViewModel
    {
    }
}
