/*
 * Pixel format codes with explicit values; an integer cast names a member only on an exact match.
 */
namespace JALTETOR.Model.Models.Camera
{
    public enum ImageFormat
    {
        Mono8 = 17301505,
        Confidence8 = 17301702,
        Mono12 = 17825797,
        Mono16 = 17825799,
        Coord3D_A16 = 17825974,
        Coord3D_B16 = 17825975,
        Coord3D_C16 = 17825976
    }
}
