using System.ComponentModel;
using System.Globalization;
using JALTETOR.Resources;

namespace JALTETOR.Helper
{
    /// <summary>
    /// Gives the text of a key in AppResources for the current culture. Bindings to the indexer
    /// (e.g. "[LocalizationTrigger]") are refreshed when the culture changes.
    /// </summary>
    public class TranslateManager : INotifyPropertyChanged
    {
        public static TranslateManager Instance { get; } = new TranslateManager();

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// A key that AppResources does not hold is returned as it is.
        /// </summary>
        public string this[string key] =>
            string.IsNullOrEmpty(key) ? key : AppResources.ResourceManager.GetString(key, CurrentCulture) ?? key;

        public void SetCulture(CultureInfo culture)
        {
            CurrentCulture = culture;
            AppResources.Culture = culture;
            // A null name tells every binding on this object, the indexer included, to read again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
