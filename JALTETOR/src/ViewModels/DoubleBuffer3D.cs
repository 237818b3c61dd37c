/*
 * Carries one 3D frame to Data3DChanged handlers: either disparity data with its transformation
 * and descriptor, or three calibrated images, or only a message in InformationText.
 */
using JALTETOR.Model.Models.Camera;
using System;

namespace JALTETOR.ViewModels
{
    public class DoubleBuffer3D : IDisposable
    {
        #region ---------- Properties, Fields ----------

        public string InformationText { get; set; }
        public Image DisparityData;
        public Image CalibratedA, CalibratedB, CalibratedC;
        public Transformation Transformation;
        public DisparityDescriptor DisparityDescriptor;

        #endregion  // Properties, Fields

        #region ---------- Methods ----------

        /// <summary>
        /// Disposes only the images that are set and clears the text; Transformation and
        /// DisparityDescriptor are left as they are.
        /// </summary>
        public void Dispose()
        {
            DisparityData?.Dispose();
            CalibratedA?.Dispose();
            CalibratedB?.Dispose();
            CalibratedC?.Dispose();

            InformationText = string.Empty;
        }
        #endregion  //  Methods
    }
}
