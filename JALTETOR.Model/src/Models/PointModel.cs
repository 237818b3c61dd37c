/*
 * Carries one measured point's values and coordinates, each paired with an invalid flag to check
 * before use.
 */
namespace JALTETOR.Model.Models
{
    public class PointModel
    {
        #region Properties
        public float Disparity { get; set; }
        public int GrayValue { get; set; }
        public int Amplitude { get; set; }

        public struct s2DPoint {
          public int X; 
          public int Y; 
        };
        /// <summary>
        /// The struct-typed property returns a copy, so change X or Y by assigning a whole new
        /// s2DPoint.
        /// </summary>
        public s2DPoint ImageCoord { get; set; }

        public struct s3DPoint{ 
          public float X; 
          public float Y;
          public float Z; 
        };
        public s3DPoint WorldCoord { get; set; }

        /// <summary>
        /// One flag covers both image coordinates; world coordinates have one flag per axis.
        /// </summary>
        public bool ImageCoordInvalid { get; set; }
        public bool  WorldCoordXInvalid { get; set; }
        public bool  WorldCoordYInvalid { get; set; }
        public bool  WorldCoordZInvalid { get; set; }
        public bool  DisparityInvalid { get; set; }
        public bool  GrayValueInvalid { get; set; }
        public bool  AmplitudeInvalid { get; set; }
        #endregion
    }
}
