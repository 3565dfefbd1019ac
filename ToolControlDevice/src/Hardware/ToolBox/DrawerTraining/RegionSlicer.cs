using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlOperations.FoamFiles;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Splits a pocket outline into pieces that each fit a single camera view and the maximum
    /// vertical size.
    /// </summary>
    public static class RegionSlicer
    {
        /// <summary>
        /// Choose the correct side of the split line for each region, and which lateral camera views it fits in
        /// Determine if horizontal split is required
        /// Perform horizontal then vertical splits to generate a single silhouette for each CameraViewData.
        /// This is returned fully populated but the CameraRegionID is incorrect (set to 0) and must be assigned after the queue has been processed for this toolbox site
        /// </summary>
        public static List<AssignedSilData> SliceAndAssignRegions(SilData sil, List<CameraViewData> cameraViews, int maxVerticalSize)
        {
            // split horizontally, then vertically
            var horizontal = new List<AssignedSilData>();
            // Camera views are expected in camera-number order starting at 1, because the split
            // loop below indexes cameraViews by camera number.
            var fullyContainedViews = cameraViews.Where(v => DoesSilFitCompletelyInCameraView(sil, v)).ToList();

            if (fullyContainedViews.Count == 1)
            {
                // fits entirely in one camera, now check if it requires a vertical split
                horizontal.Add(new AssignedSilData(sil, fullyContainedViews.First().CameraNumber));
            }
            else if (fullyContainedViews.Count > 1)
            {
                // fits entirely in multiple cameras, choose the one whose center is closest to roi center
                CameraViewData best = null;
                // Ties on distance keep the earlier view, so the lower camera number wins.
                int distance = int.MaxValue;

                foreach (var view in fullyContainedViews)
                {
                    var offCenter = SilCenterDistanceFromViewCenter(sil, view);
                    if (offCenter < distance)
                    {
                        distance = offCenter;
                        best = view;
                    }
                }

                horizontal.Add(new AssignedSilData(sil, best.CameraNumber));
            }
            else
            {
                // doesn't fit in any camera view, so horizontal split and send what we can
                var leftSideCameras = cameraViews.Where(v => IsLeftSideOfSilInCameraView(sil, v)).Select(lv => lv.CameraNumber)
                    .DefaultIfEmpty(cameraViews.Where(v => v.LeftLimit > sil.Ulc.X).Select(lv => lv.CameraNumber).DefaultIfEmpty(cameraViews.Count).Min()).Max();
                var rightSideCameras = cameraViews.Where(v => IsRightSideOfSilInCameraView(sil, v)).Select(lv => lv.CameraNumber)
                    .DefaultIfEmpty(cameraViews.Where(v => v.RightLimit < sil.Ulc.X + sil.Width - 1).Select(lv => lv.CameraNumber).DefaultIfEmpty(1).Max()).Min();

                var leftOver = sil;
                for (int c = leftSideCameras; c < rightSideCameras; c++)
                {
                    // Cuts halfway across the gap or overlap between adjacent views, for example
                    // right limit 600 and next left limit 500 give a cut at 550.
                    var splitLine = (cameraViews[c - 1].RightLimit + cameraViews[c].LeftLimit) / 2;
                    var splits = SilSplitter.HorizontalSplit(leftOver, splitLine);

                    // splits[0] is the part left of the cut and goes to camera c; the remainder
                    // carries on to the next cut.
                    horizontal.Add(new AssignedSilData(splits[0], c));

                    leftOver = splits[1];
                }

                horizontal.Add(new AssignedSilData(leftOver, rightSideCameras));
            }

            // now have all objects fit in one camera view, split vertically if required
            var vertical = new List<AssignedSilData>();
            foreach (var data in horizontal)
            {
                // Vertical splitting keeps each piece on the camera chosen for its horizontal
                // part.
                var verticalBits = SilSplitter.VerticalSplit(data.Silhouette, maxVerticalSize);
                foreach (var bit in verticalBits)
                {
                    vertical.Add(new AssignedSilData(bit, data.CameraNumber));
                }
            }

            return vertical;
        }

        private static bool DoesSilFitCompletelyInCameraView(SilData sil, CameraViewData view)
        {
            // Limits are inclusive pixel columns, hence the minus 1 for the last column of the
            // outline.
            return sil.Ulc.X >= view.LeftLimit && (sil.Ulc.X + sil.Width - 1) <= view.RightLimit;
        }

        private static bool IsLeftSideOfSilInCameraView(SilData sil, CameraViewData view)
        {
            return sil.Ulc.X >= view.LeftLimit && sil.Ulc.X <= view.RightLimit;
        }

        private static bool IsRightSideOfSilInCameraView(SilData sil, CameraViewData view)
        {
            var x = sil.Ulc.X + sil.Width - 1;
            return x >= view.LeftLimit && x <= view.RightLimit;
        }

        private static int SilCenterDistanceFromViewCenter(SilData sil, CameraViewData view)
        {
            // Both centers use integer division, for example a column range of 10 to 19 has center
            // 14.
            return Math.Abs(((sil.Ulc.X + sil.Ulc.X + sil.Width - 1) / 2) - ((view.LeftLimit + view.RightLimit) / 2));
        }
    }
}
