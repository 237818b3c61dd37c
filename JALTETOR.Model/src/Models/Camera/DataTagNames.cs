/*
 * Numeric tags from 0 to 33, one per named image or data kind, with no gaps and each value set
 * explicitly.
 */
namespace JALTETOR.Model.Models.Camera
{
    public enum DataTagNames
    {
        LeftRaw = 0,
        RightRaw = 1,
        LeftRectified = 2,
        RightRectified = 3,
        /// <summary>
        /// Several names here also appear in OutputModeId with other numbers. DisparityC is 4 here
        /// but 1 there, so casting between the two enums does not carry the name over.
        /// </summary>
        DisparityC = 4,
        DisparityDesc = 5,
        CalibratedA = 6,
        CalibratedB = 7,
        CalibratedC = 8,
        Transformation = 9,
        Confidence = 10,
        Intensity = 11,
        Amplitude = 12,
        Distance = 13,
        Phase0 = 14,
        Phase90 = 15,
        Phase180 = 16,
        Phase270 = 17,
        /// <summary>
        /// The numbers do not follow the angle. The 45-degree steps 45, 135, 225 and 315 take 18 to
        /// 21, after Phase270 at 17.
        /// </summary>
        Phase45 = 18,
        Phase135 = 19,
        Phase225 = 20,
        Phase315 = 21,
        RectifiedC = 22,
        RectifiedZDesc = 23,
        CameraCalibration = 24,
        CaptureInfo = 25,
        Bootloader = 26,
        Linux = 27,
        Application = 28,
        GrayValueLowNoise = 29,
        RGB888intensity = 30,
        UVWert = 31,
        CalibratedImageRGB888 = 32,
        CalibratedImageUVWert = 33
    }
}
