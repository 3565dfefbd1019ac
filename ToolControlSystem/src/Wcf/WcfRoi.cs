using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Region of Interest (ROI)
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfRoi : ILoggable
    {
        /// <summary>
        /// Smallest width or height, in the same units as X and Y, that ExpandForVisibilityDevice
        /// lets a region keep.
        /// </summary>
        const int MINIMUM_DEVICE_ROI_DIMENSION = 40;

        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }
        /// <summary>
        /// Position of upper left corner along the length of the tool, in robot coordinates, in micrometers.
        /// Positions for lower left corner of the ToolImage At Position 1{X = 0, Y = 0}. Positions increase from the left to the right.
        /// </summary>
        [DataMember]
        public int X { get; set; }
        /// <summary>
        /// Position of upper left corner along the width of the tool, in robot coordinates, in micrometers.
        /// Positions for lower left corner of the ToolImage At Position 1{X = 0, Y = 0}. Positions increase from bottom to top.
        /// </summary>
        [DataMember]
        public int Y { get; set; }
        [DataMember]
        public int Width { get; set; }
        [DataMember]
        public int Height { get; set; }
        
        public string LogInfo()
        {
            return $"ID {ID} ULC <{X}, {Y}> SIZE {Width} x {Height}";
        }

        /// <summary>
        /// Only position and size are compared; ID is ignored, so the same region stored twice
        /// still matches.
        /// </summary>
        public bool IsMatch(WcfRoi other)
        {
            return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }

        /// <summary>
        /// This grows an undersized side around its centre, clamping at zero. Example: Width 10 at
        /// X 100 gives delta 30, X 85 and Width 40.
        /// </summary>
        public void ExpandForVisibilityDevice()
        {
            if (Width < MINIMUM_DEVICE_ROI_DIMENSION)
            {
                int deltaX = MINIMUM_DEVICE_ROI_DIMENSION - Width;
                // Integer division drops the odd unit, so an odd delta leaves the region one unit
                // further right than centred.
                X -= deltaX / 2;
                // Clamping moves the region rather than shrinking it, so near the edge it is no
                // longer centred.
                if (X < 0) { X = 0; }
                Width = MINIMUM_DEVICE_ROI_DIMENSION;
            }

            if (Height < MINIMUM_DEVICE_ROI_DIMENSION)
            {
                int deltaY = MINIMUM_DEVICE_ROI_DIMENSION - Height;
                Y -= deltaY / 2;
                if (Y < 0) { Y = 0; }
                Height = MINIMUM_DEVICE_ROI_DIMENSION;
            }
        }
    }
}
