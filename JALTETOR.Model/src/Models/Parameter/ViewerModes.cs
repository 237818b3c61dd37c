/*
 * Grabber, color and dimension modes. Each enum's first member is 0 and is therefore its default.
 */
namespace JALTETOR.Model.Models.Parameter
{
    public enum GrabberMode
    {
        Play = 0,
        Pause = 1,
        Snapshot = 2,
        ExternalTrigger = 3
    }
    public enum ColorFormatId
    {
        Color = 0,
        Gray = 1
    }

    public enum DimensionId
    {
        e2D = 0,
        e3D = 1
    }
}
