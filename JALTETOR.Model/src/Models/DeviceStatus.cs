/*
 * Severity from 0 to 2; Ok is 0 and so the default value.
 */
namespace JALTETOR.Model.Models
{
    public enum DeviceStatus
    {
        Ok = 0,
        Warning = 1,
        Error = 2
    }
}
