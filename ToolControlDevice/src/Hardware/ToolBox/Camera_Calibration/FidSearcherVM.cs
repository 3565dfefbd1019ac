/*
 * Shows a fiducial search as an overlay image. The searcher's average colour is drawn as gray,
 * pixels that passed the threshold turn red, and blob markers go on top: yellow for valid-sized
 * blobs and spring green for fid candidates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ToolControlGUI.Shared.Images;
using ToolControlGUI;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class FidSearcherVM : AbstractImageOverlayVM
    {
        #region Constructors

        public FidSearcherVM(FidSearcher fidSearcher, IDisplayManagerInfo info, string instructions = null)
            : base(string.IsNullOrEmpty(instructions) ? GUIStrings.EngineeringData + ": Dot Detection" : instructions, info)
        {
            // Copying one value into all three channels gives gray; e.g. 128 becomes 0x808080.
            int[] image = fidSearcher.AverageColorImageData.Select(a => (a << 16) | (a << 8) | a).ToArray();
            
            // Set pixels greater than the grass threshold to Red.
            for (int i = 0; i < image.Length; ++i)
            {
                // ThresholdedImageData is indexed in step with the image, with one flag per pixel.
                if (fidSearcher.ThresholdedImageData[i])
                    image[i] = Color.Red.ToArgb();
            }
            image.AddFidIndicators(fidSearcher.Resolution, new List<Tuple<List<FidCandidate>, Color>>() { new Tuple<List<FidCandidate>, Color>(fidSearcher.ValidSizedBlobs, Color.Yellow) , new Tuple<List<FidCandidate>, Color>(fidSearcher.FidCandidates, Color.SpringGreen) });
            LoadImageSource(image, fidSearcher.Resolution);
        }
        #endregion
    }
}
