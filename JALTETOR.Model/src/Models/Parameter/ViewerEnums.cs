/*
 * Selectors for the parameter set, the 2D image type and the 3D camera position.
 * eParameterSet.Setup is 0 and therefore the default.
 */
namespace JALTETOR.Model.Models.Parameter
{
    public enum eParameterSet
    {
        Setup = 0,
        Current = 1,
        Backup = 2,
        Default = 3,
        Application = 4
    }
    /// <summary>
    /// Left, Right and Split are 4, 5 and 6 both here and in e3DCameraPosition. The other members
    /// share no meaning by number.
    /// </summary>
    public enum e2DViewerImageTypes
    {
        Amplitude = 0,
        Confidence = 1,
        Disparity = 2,
        Distance = 3,
        Left = 4,
        Right = 5,
        Split = 6,
        GrayColors = 7,
        Colorized = 8,
        CalibratedImage = 9
    }
    public enum e3DCameraPosition
    {
        Move = 0,
        Front = 1,
        Top = 2,
        Bottom = 3,
        Left = 4,
        Right = 5,
        Split = 6
    }
}
