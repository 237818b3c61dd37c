/*
 * Looks up a titled, predefined set of parameter ids for a group and sensor type. Lists of ids are
 * declared first, the two summary lists are built from them, and a dictionary keyed by the group
 * name joined to the sensor type name holds one ParameterGroupModel per supported pair.
 * GetParameterList rebuilds that key from its arguments and returns the stored model, or an
 * untitled model with no lists. All state is static, and the returned models and their lists are
 * the shared instances, not copies.
 */
using System.Collections.Generic;
using System.Linq;
using JALTETOR.Model.Models.Device;

namespace JALTETOR.Model.Models.Parameter
{
    public static class ParameterGroupModelsRepository
    {
        /// <summary>
        /// Stereo ids for the 3D-Data group; this list instance is also that group's basic list,
        /// and its ids are copied into StereoSummary.
        /// </summary>
        private static readonly List<ParameterId> Stereo3DData = new List<ParameterId>
        {
            ParameterId.SGBMEnableMedian,
            ParameterId.SGBMPenalty1,
            ParameterId.SGBMPenalty2,
            ParameterId.SGBMUniqueness
        };

        /// <summary>
        /// Time-of-flight 3D-Data basics; the advanced filter ids for that group are given inline
        /// in the dictionary.
        /// </summary>
        private static readonly List<ParameterId> Tof3DData = new List<ParameterId>
            {ParameterId.RangeMode, ParameterId.ExposureTime};

        /// <summary>
        /// Same ids as TofTrigger but a separate instance, so changing one sensor's trigger list
        /// leaves the other's alone.
        /// </summary>
        private static readonly List<ParameterId> StereoTrigger = new List<ParameterId>
            {ParameterId.TriggerSource, ParameterId.AutoTriggerFrameRate, ParameterId.TriggerActivation};

        private static readonly List<ParameterId> TofTrigger = new List<ParameterId>
            {ParameterId.TriggerSource, ParameterId.AutoTriggerFrameRate, ParameterId.TriggerActivation};

        private static readonly List<ParameterId> StereoCamera = new List<ParameterId>
            {ParameterId.ExposureTime, ParameterId.Gain, ParameterId.Illumination};

        private static readonly List<ParameterId> StereoViewport = new List<ParameterId>
            {ParameterId.ExposureTime, ParameterId.SGBMEnableMedian, ParameterId.OutputMode};

        private static readonly List<ParameterId> TofMeasurement = new List<ParameterId>
            {ParameterId.RangeMode, ParameterId.ExposureTime, ParameterId.MinimumAmplitude};

        private static readonly List<ParameterId> TofFilter = new List<ParameterId>
            {ParameterId.FlyingPixelFilterEnabled, ParameterId.SpatialFilterEnabled, ParameterId.TemporalFilter};

        /// <summary>
        /// Single-entry lists placed first in each summary, so OutputMode leads both summary
        /// groups.
        /// </summary>
        private static readonly List<ParameterId> StereoOutput = new List<ParameterId> {ParameterId.OutputMode};

        private static readonly List<ParameterId> TofOutput = new List<ParameterId> {ParameterId.OutputMode};

        /// <summary>
        /// Concat followed by ToList copies the ids when the class initializes. The result has 11
        /// entries in order: OutputMode, the four SGBM ids, ExposureTime, Gain, Illumination, then
        /// the three trigger ids. Later edits to the source lists do not reach this copy. It must
        /// stay declared after the lists it reads, because static fields initialize in declaration
        /// order and an earlier position would see them as null.
        /// </summary>
        private static readonly List<ParameterId> StereoSummary = (new List<ParameterId>())
            .Concat(StereoOutput)
            .Concat(Stereo3DData)
            .Concat(StereoCamera)
            .Concat(StereoTrigger)
            .ToList();

        /// <summary>
        /// Built the same way for time-of-flight, giving 10 ids: OutputMode, the three filter ids,
        /// RangeMode, ExposureTime, MinimumAmplitude, then the three trigger ids.
        /// </summary>
        private static readonly List<ParameterId> TofSummary = (new List<ParameterId>())
            .Concat(TofOutput)
            .Concat(TofFilter)
            .Concat(TofMeasurement)
            .Concat(TofTrigger)
            .ToList();

        /// <summary>
        /// Without a sensor type, the stereo entries are used. For example, TRIGGER with SR3D_TOF
        /// builds the key TRIGGERSR3D_TOF, which matches how the dictionary keys are formed.
        /// </summary>
        public static ParameterGroupModel GetParameterList(ParameterGroup parameterGroup,
            DeviceModel.Sensortype sensortype = DeviceModel.Sensortype.SR3D_STEREO)
        {
            var queryKey = parameterGroup.ToString();
            var sensortypeKey = sensortype.ToString();

            if (ParameterGroupDict.ContainsKey(queryKey + sensortypeKey))
            {
                return ParameterGroupDict[queryKey + sensortypeKey];
            }

            // Unknown pairs, such as CAMERA with SR3D_TOF, get a fresh model with an empty title
            // and null basic and advanced lists instead of an exception.
            return new ParameterGroupModel(string.Empty, null);
        }

        /// <summary>
        /// Member names become part of the dictionary keys through ToString. The members from
        /// Lighting to Oxidation have no entries, so they always get the empty fallback.
        /// </summary>
        public enum ParameterGroup
        {
            SUMMARY,
            e3DDATA,
            TRIGGER,
            CAMERA,
            PARAMETERS,
            VIEWPORT,
            EXPLORE_SUMMARY,
            MEASUREMENT,
            FILTER,
            OUTPUT,
            Lighting,
            Extraction,
            Preparation,
            Fluidics,
            Acquisition,
            LaserCharacterization,
            Oxidation
        }

        /// <summary>
        /// Declared last so every list it references is already set. Each key adds a sensor type
        /// string to a ParameterGroup value, which joins their names into the same key
        /// GetParameterList builds. A duplicate key would make the initializer throw when the class
        /// is first used.
        /// </summary>
        private static readonly Dictionary<string, ParameterGroupModel> ParameterGroupDict =
            new Dictionary<string, ParameterGroupModel>
            {
                {
                    ParameterGroup.SUMMARY + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("Summary", StereoSummary)
                },
                {
                    ParameterGroup.SUMMARY + DeviceModel.Sensortype.SR3D_TOF.ToString(),
                    new ParameterGroupModel("Summary", TofSummary)
                },
                {
                    ParameterGroup.e3DDATA + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("3D-Data", Stereo3DData)
                },
                {
                    ParameterGroup.e3DDATA + DeviceModel.Sensortype.SR3D_TOF.ToString(),
                    new ParameterGroupModel("3D-Data", Tof3DData, new List<ParameterId>
                    {
                        ParameterId.MinimumAmplitude,
                        ParameterId.SpatialFilterEnabled,
                        ParameterId.SpatialFilterStrength,
                        ParameterId.TemporalFilter,
                        ParameterId.FlyingPixelFilterEnabled
                    })
                },
                {
                    ParameterGroup.TRIGGER + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("Trigger", StereoTrigger)
                },
                {
                    ParameterGroup.TRIGGER + DeviceModel.Sensortype.SR3D_TOF.ToString(),
                    new ParameterGroupModel("Trigger", TofTrigger)
                },
                {
                    ParameterGroup.CAMERA + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("Camera", StereoCamera)
                },
                {
                    ParameterGroup.PARAMETERS + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("Parameters", new List<ParameterId> {ParameterId.All})
                },
                {
                    ParameterGroup.VIEWPORT + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("Viewport", StereoViewport, new List<ParameterId>
                    {
                        ParameterId.Gain,
                        ParameterId.SGBMDisparityCount
                    })
                },
                {
                    ParameterGroup.EXPLORE_SUMMARY + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("Summary",
                        new List<ParameterId>
                        {
                            ParameterId.ExposureTime,
                            ParameterId.Gain
                        },
                        new List<ParameterId>
                        {
                            ParameterId.Illumination,
                            ParameterId.SGBMDisparityCount
                        })
                },
                {
                    ParameterGroup.MEASUREMENT + DeviceModel.Sensortype.SR3D_TOF.ToString(),
                    new ParameterGroupModel("Measurement", TofMeasurement, new List<ParameterId>
                    {
                        ParameterId.CameraMode,
                        ParameterId.BinningMode
                    })
                },
                {
                    ParameterGroup.FILTER + DeviceModel.Sensortype.SR3D_TOF.ToString(),
                    new ParameterGroupModel("Filter", TofFilter)
                },
                {
                    ParameterGroup.OUTPUT + DeviceModel.Sensortype.SR3D_STEREO.ToString(),
                    new ParameterGroupModel("Output", StereoOutput)
                },
                {
                    ParameterGroup.OUTPUT + DeviceModel.Sensortype.SR3D_TOF.ToString(),
                    new ParameterGroupModel("Output", TofOutput)
                },
            };
    }
}
