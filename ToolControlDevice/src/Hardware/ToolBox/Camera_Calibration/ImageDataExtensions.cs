using System.Drawing;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Guide lines drawn into row-major packed RGB image data, beside the fid indicators of
    /// FidCandidateExtensions. Pixels outside the image are left out.
    /// </summary>
    public static class ImageDataExtensions
    {
        /// <summary>
        /// Paints one whole row; red unless a colour is given.
        /// </summary>
        public static void AddRowIndicator(this int[] imageData, Size resolution, int row, Color? color = null)
        {
            imageData.AddRectangle(resolution, new Point(0, row), new Size(resolution.Width, 1), color ?? Color.Red, 1);
        }

        /// <summary>
        /// Paints one whole column; red unless a colour is given.
        /// </summary>
        public static void AddColumnIndicator(this int[] imageData, Size resolution, int column, Color? color = null)
        {
            imageData.AddRectangle(resolution, new Point(column, 0), new Size(1, resolution.Height), color ?? Color.Red, 1);
        }

        /// <summary>
        /// Paints the outline of a rectangle, the given number of pixels thick, inside its bounds.
        /// </summary>
        public static void AddRectangle(this int[] imageData, Size resolution, Point origin, Size size, Color color, int thickness)
        {
            var value = color.ToArgb();
            for (int y = origin.Y; y < origin.Y + size.Height; y++)
            {
                for (int x = origin.X; x < origin.X + size.Width; x++)
                {
                    bool isBorder = (x - origin.X < thickness) || (origin.X + size.Width - 1 - x < thickness)
                                    || (y - origin.Y < thickness) || (origin.Y + size.Height - 1 - y < thickness);
                    if (isBorder && x >= 0 && y >= 0 && x < resolution.Width && y < resolution.Height)
                    {
                        imageData[x + (y * resolution.Width)] = value;
                    }
                }
            }
        }
    }
}
