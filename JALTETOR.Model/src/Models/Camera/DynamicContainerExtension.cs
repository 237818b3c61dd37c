/*
 * Converts messages held in a VSX dynamic container into the plain model classes used by
 * CameraModel. Each extension method looks up a message by the string form of a DataTagNames value
 * and casts it to the expected message class. It then copies that message's fields into a new
 * model object. A null container, an absent tag or a message of another class all give null
 * instead of throwing. HasImage only tests for presence and converts nothing.
 */
using LORVINOR.Foundation.Communication.Vsx.Data;
using LORVINOR.Foundation.Communication.Vsx.Message;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace JALTETOR.Model.Models.Camera
{
    internal static class DynamicContainerExtension
    {
        /// <summary>
        /// The DisparityDesc tag can carry either of two descriptor message types, and the mapping
        /// is chosen by the message's MessageType.
        /// </summary>
        public static DisparityDescriptor GetDisparityDescriptor(this IVsxDynamicContainer dynamicContainer)
        {
            if (dynamicContainer == null || !dynamicContainer.ContainsMessage(DataTagNames.DisparityDesc.ToString())) return null;

            //Check for DisparityDescriptor1
            if (dynamicContainer.GetMessage(DataTagNames.DisparityDesc.ToString()).MessageType == VsxMessageType.DisparityDescriptor)
            {
                // If MessageType says DisparityDescriptor but the object is not a
                // VsxDisparityDescriptorMessage, the as-cast yields null and so does the method.
                // This older message has no offset fields, so fixed values are filled in: U = -128
                // px and V = 0 px.
                var disparityDescriptorMessage = dynamicContainer.GetMessage(DataTagNames.DisparityDesc.ToString()) as VsxDisparityDescriptorMessage;
                if (disparityDescriptorMessage == null) return null;
                //Set defaults for new fields
                var disparityDescriptor = new DisparityDescriptor()
                {
                    FocalLength = disparityDescriptorMessage.FocalLength,
                    PrincipalPointU = disparityDescriptorMessage.PrincipalPointU,
                    PrincipalPointV = disparityDescriptorMessage.PrincipalPointV,
                    Baseline = disparityDescriptorMessage.Baseline,
                    OffsetLeftRectifiedToDisparityU = -128d,
                    OffsetLeftRectifiedToDisparityV = 0d,
                };

                return disparityDescriptor;
            }

            //Check for DisparityDescriptor2
            if (dynamicContainer.GetMessage(DataTagNames.DisparityDesc.ToString()).MessageType == VsxMessageType.DisparityDescriptor2)
            {
                // The second message type carries its own offsets, so they are copied as they are
                // rather than defaulted.
                var disparityDescriptorMessage = dynamicContainer.GetMessage(DataTagNames.DisparityDesc.ToString()) as VsxDisparityDescriptor2Message;
                if (disparityDescriptorMessage == null) return null;

                var disparityDescriptor = new DisparityDescriptor()
                {
                    FocalLength = disparityDescriptorMessage.FocalLength,
                    PrincipalPointU = disparityDescriptorMessage.PrincipalPointU,
                    PrincipalPointV = disparityDescriptorMessage.PrincipalPointV,
                    Baseline = disparityDescriptorMessage.Baseline,
                    OffsetLeftRectifiedToDisparityU = disparityDescriptorMessage.OffsetLeftRectifiedToDisparityU,
                    OffsetLeftRectifiedToDisparityV = disparityDescriptorMessage.OffsetLeftRectifiedToDisparityV
                };

                return disparityDescriptor;
            }

            // Any other MessageType stored under DisparityDesc gives null.
            return null;
        }

        /// <summary>
        /// Needs the Transformation tag and a VsxTransformationMessage; anything else gives null.
        /// </summary>
        public static Transformation GetTransformation(this IVsxDynamicContainer dynamicContainer)
        {
            if (dynamicContainer == null || !dynamicContainer.ContainsMessage(DataTagNames.Transformation.ToString())) return null;

            var transformationMessage = dynamicContainer.GetMessage(DataTagNames.Transformation.ToString()) as VsxTransformationMessage;
            if (transformationMessage == null) return null;

            // The matrix comes from the message's GetTransformationMatrix rather than being built
            // here from the quaternion and translation fields.
            var transformation = new Transformation()
            {
                QuaternionQ0 = transformationMessage.QuaternionQ0,
                QuaternionQ1 = transformationMessage.QuaternionQ1,
                QuaternionQ2 = transformationMessage.QuaternionQ2,
                QuaternionQ3 = transformationMessage.QuaternionQ3,
                TranslationTX = transformationMessage.TranslationTX,
                TranslationTY = transformationMessage.TranslationTY,
                TranslationTZ = transformationMessage.TranslationTZ,
                TransformationMatrix = transformationMessage.GetTransformationMatrix()
            };

            return transformation;
        }        


        /// <summary>
        /// imageTag selects which image message to read. Only VsxImageData2Message is accepted, so
        /// a message of another class under that tag gives null even though HasImage would report
        /// true.
        /// </summary>
        public static Image GetImage(this IVsxDynamicContainer dynamicContainer, DataTagNames imageTag)
        {
            if (dynamicContainer == null || !dynamicContainer.ContainsMessage(imageTag.ToString())) return null;

            var imageDataMessage = dynamicContainer.GetMessage(imageTag.ToString()) as VsxImageData2Message;
            if (imageDataMessage == null) return null;

            // Format is converted to ImageFormat by numeric cast, and FrameCounter is cast to
            // ulong. Data and FloatData are assigned directly from the message's properties.
            var image = new Image()
            {
                Format = (ImageFormat)imageDataMessage.Format,
                Width = imageDataMessage.Width,
                Height = imageDataMessage.Height,
                LinePitch = imageDataMessage.LinePitch,
                FrameCounter = (ulong)imageDataMessage.FrameCounter,
                CoordinateScale = imageDataMessage.CoordinateScale,
                CoordinateOffset = imageDataMessage.CoordinateOffset,
                AxisMin = imageDataMessage.AxisMin,
                AxisMax = imageDataMessage.AxisMax,
                InvalidDataValue = imageDataMessage.InvalidDataValue,
                Data = imageDataMessage.ImageData,
                FloatData = imageDataMessage.ImageDataFloats,
            };

            return image;
        }

        public static CaptureInformation GetCaptureInformation(this IVsxDynamicContainer dynamicContainer)
        {
            if (dynamicContainer == null || !dynamicContainer.ContainsMessage(DataTagNames.CaptureInfo.ToString())) return null;

            var captureInfoMessage = dynamicContainer.GetMessage(DataTagNames.CaptureInfo.ToString()) as VsxCaptureInformationMessage;

            if (captureInfoMessage == null) return null;

            // TriggerCounter maps from the message's TriggerCtr; every other field keeps the same
            // name.
            var captureInfo = new CaptureInformation()
            {
                TriggerCounter = captureInfoMessage.TriggerCtr,
                ParameterId = captureInfoMessage.ParameterId,
                JobId = captureInfoMessage.JobId,
                RotaryEncoder = captureInfoMessage.RotaryEncoder,
                FrameCounter = captureInfoMessage.FrameCounter,
                Timestamp = captureInfoMessage.Timestamp,
                ExposureTime = captureInfoMessage.ExposureTime,
                Gain = captureInfoMessage.Gain,
                Illumination = captureInfoMessage.Illumination,
                TriggerSource = captureInfoMessage.TriggerSource,          
            };

            return captureInfo;
        }

        /// <summary>
        /// Only the Bootloader, Linux and Application tags are accepted. Any other fileType returns
        /// null before the container is searched, and the allowed list is rebuilt on each call.
        /// </summary>
        public static DeviceFile GetDeviceFile(this IVsxDynamicContainer dynamicContainer, DataTagNames fileType)
        {
            // Checks both dynamicContainer and fileType are valid
            if (dynamicContainer == null || !(new List<DataTagNames>() { DataTagNames.Bootloader, DataTagNames.Linux, DataTagNames.Application }).Contains(fileType)
                || !dynamicContainer.ContainsMessage(fileType.ToString())) return null;

            var deviceFileTransfer = dynamicContainer.GetMessage(fileType.ToString()) as VsxFileMessage;

            if (deviceFileTransfer == null) return null;
            var deviceFile = new DeviceFile()
            {
                Status = deviceFileTransfer.Status,
                Path = deviceFileTransfer.Path,
                MimeType = deviceFileTransfer.MimeType,
                Contents = deviceFileTransfer.Contents
            };
            return deviceFile;
        }

        /// <summary>
        /// Checks only that a message exists under the tag, not its type. A null container gives
        /// false.
        /// </summary>
        public static bool HasImage(this IVsxDynamicContainer dynamicContainer, DataTagNames imageTag)
        { 
            return dynamicContainer?.ContainsMessage(imageTag.ToString()) ?? false; 
        }
    }
}
