/*
 * Small id enums for identification fields, illumination, output mode and trigger source. Each
 * member has an explicit value starting at 0, so each enum's first member is also its default.
 */
namespace JALTETOR.Model.Models.Parameter
{
    /// <summary>
    /// These ten names appear in the same order as ParameterId 26 to 35. Each ParameterId value is
    /// this value plus 26, e.g. SerialNumber 5 here is 31 there, so a direct cast picks the wrong
    /// parameter.
    /// </summary>
    public enum IdentificationIds
    {
        VendorName = 0,
        VendorURL = 1,
        /// <summary>
        /// Spelt as ParameterId.ProcutName: the page matches these names with the device's parameter ids.
        /// </summary>
        ProcutName = 2,
        PartNumber = 3,
        ProductClass = 4,
        SerialNumber = 5,
        FirmwareVersion = 6,
        HardwareVersion = 7,
        ProtocolStackRevision = 8,
        UniqueProductID = 9
    }
    public enum IlluminationId
    {
        None = 0,
        Onboard = 1,
        Projector = 2
    }
    /// <summary>
    /// LeftRaw is 4 here but 0 in DataTagNames, so mode and tag numbers do not line up.
    /// </summary>
    public enum OutputModeId
    {
        CalibratedABC_Grid = 0,
        DisparityC = 1,
        DisparityCAndRaw = 2,
        DisparityCAndRectified = 3,
        LeftRaw = 4,
        LeftRectified = 5,
        RightRaw = 6,
        RightRectified = 7,
        StereoRaw = 8,
        StereoRectified = 9,
        CalibratedABC_Grid_Amp = 10,
        CalibratedC = 11,
        CalibratedC_Amp = 12,
        DistAmp = 13,
        Distance = 14,
        RectifiedC = 15
    }
    public enum TriggerSourceId
    {
        AutoTrigger = 0,
        Line1 = 1,
        Software = 2
    }
}
