/*
 * Language codes en 0 and de 1; en is the default value.
 */
namespace JALTETOR.Model.Models
{
    public enum Languages
    {
        en = 0,
        de = 1
    }
}
