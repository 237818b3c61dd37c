using System.Windows;

namespace JALTETOR.WPF.Core
{
    /// <summary>
    ///     App.xaml.cs
    /// </summary>
    public partial class App : Application
    {
    }
}
