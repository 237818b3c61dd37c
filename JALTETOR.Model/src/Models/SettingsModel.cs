/*
 * Holds the selected language setting.
 */
namespace JALTETOR.Model.Models
{
    public class SettingsModel
    {
        public Languages Language { get; set; }
    }
}
