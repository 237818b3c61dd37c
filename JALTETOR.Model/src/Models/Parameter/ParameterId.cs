/*
 * Numeric ids for device parameters, set explicitly from 0 to 39 with no gaps. Callers such as
 * IParameterService pick a parameter by one of these ids within a parameter set.
 */
namespace JALTETOR.Model.Models.Parameter
{
    public enum ParameterId
    {
        /// <summary>
        /// All is 0, so it is both default(ParameterId) and the member an integer literal 0
        /// converts to implicitly.
        /// </summary>
        All = 0,
        ExposureTime = 1,
        TriggerEnabled = 2,
        AutoTriggerFrameRate = 3,
        TriggerSoftware = 4,
        TriggerSource = 5,
        TriggerActivation = 6,
        OutputMode = 7,
        GetLicenses = 8,
        SGBMDisparityCount = 9,
        SGBMPenalty1 = 10,
        SGBMPenalty2 = 11,
        SGBMUniqueness = 12,
        SGBMOffset = 13,
        SGBMEnableMedian = 14,
        Illumination = 15,
        Gain = 16,
        DownloadAll = 17,
        RangeMode = 18,
        MinimumAmplitude = 19,
        SpatialFilterEnabled = 20,
        SpatialFilterStrength = 21,
        TemporalFilter = 22,
        FlyingPixelFilterEnabled = 23,
        CameraMode = 24,
        BinningMode = 25,
        /// <summary>
        /// VendorName through UniqueProductID (26 to 35) follow IdentificationIds 0 to 9 in the
        /// same order, offset by 26.
        /// </summary>
        VendorName = 26,
        VendorURL = 27,
        ProcutName = 28,
        PartNumber = 29,
        ProductClass = 30,
        SerialNumber = 31,
        FirmwareVersion = 32,
        HardwareVersion = 33,
        ProtocolStackRevision = 34,
        UniqueProductID = 35,
        ApplicationSpecificTag = 36,
        FunctionTag = 37,
        LocationTag = 38,
        RangeCalibratedImageMax = 39
    }
}
