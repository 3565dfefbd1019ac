/*
 * For each camera, turns three white-strip finders into a 256-row window and top and bottom
 * cut-ins for 14 drawer positions. The constructor picks each camera's finders from the left or
 * right list by camera ID. CalculateCutInsForCamera fits lines of strip top and bottom against fid
 * spacing from the two lower drawers and applies them to later positions. CalculateCameraViewShift
 * moves the window so each measured strip, padded by 8 rows, fits inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI.Shared.Images;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripAnalyzer
    {
        /// <summary>
        /// One list of 14 entries per camera, at index cameraId - 1.
        /// </summary>
        public List<List<WhiteStripCorrected>> Correcteds { get; }
        public WhiteStripAnalyzer(List<WhiteStripFinder[]> leftFinders, List<WhiteStripFinder[]> rightFinders = null, List<double> drawerFidSpacings = null)
        {
            Correcteds = new List<List<WhiteStripCorrected>>();
            // An empty right list counts as none, so every camera then comes from the left list.
            if (rightFinders != null && rightFinders.Count == 0) rightFinders = null;
            // Camera IDs come from the first finder of each array; cameras run from 1 to the
            // highest.
            int maxCameraId = leftFinders.Select(f => f[0].CameraId).Max();
            if (rightFinders != null) maxCameraId = Math.Max(maxCameraId, rightFinders.Select(f => f[0].CameraId).Max());
            for(var cameraId = 1; cameraId <= maxCameraId; cameraId++)
            {
                WhiteStripFinder[] finders;
                // Cameras below 4 use the left list. Each list is indexed from its own first
                // camera ID, so camera 1 with left IDs starting at 1 takes leftFinders[0].
                if (rightFinders == null || cameraId < 4)
                {
                    finders = leftFinders[cameraId - CalibrationConstants.CAL_STRIP_LEFT.CameraIds.First()];
                }
                else
                {
                    finders = rightFinders[cameraId - CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.First()];
                }

                var camera = CalculateCutInsForCamera(finders, drawerFidSpacings);
                Correcteds.Add(camera);
            }
        }

        private List<WhiteStripCorrected> CalculateCutInsForCamera(WhiteStripFinder[] finders, List<double> drawerFidSpacings)
        {
            // Fixed order: [0] top drawer, [1] last row, [2] next-to-last row.
            if (finders.Length != 3) throw new Exception();
            var topFinder = finders[0];
          
            var lastRowFinder = finders[1];
            var nextToLastRowFinder = finders[2];
            // Strip rows per unit of fid spacing; the lower finder with the higher ratio becomes
            // equationFinder, and a tie picks the last-row finder.
            var finderUsedForEquation = lastRowFinder.NumRows / lastRowFinder.ApproximateFidSpacing;
            var finderOppositeOfEquation = nextToLastRowFinder.NumRows / nextToLastRowFinder.ApproximateFidSpacing;

            WhiteStripFinder equationFinder, oppositeOfEquationFinder;
            if (finderUsedForEquation < finderOppositeOfEquation)
            {
                equationFinder = nextToLastRowFinder;
                oppositeOfEquationFinder = lastRowFinder;
            }
            else
            {
                equationFinder = lastRowFinder;
                oppositeOfEquationFinder = nextToLastRowFinder;

            }

            // The 256-row window starts centred, so a 512-row image starts it at 128.
            var drawerLocalOrigin = finders[0].CalImage.Resolution.Height / 2 - 128;
            // Shifts apply in sequence, each to the window left by the one before, so
            // equationFinder's adjustment is the last one applied.
            drawerLocalOrigin += CalculateCameraViewShift(topFinder, drawerLocalOrigin);
            drawerLocalOrigin += CalculateCameraViewShift(oppositeOfEquationFinder, drawerLocalOrigin);
            drawerLocalOrigin += CalculateCameraViewShift(equationFinder, drawerLocalOrigin);

            // Lines through the (fid spacing, top row) and (fid spacing, bottom row) points of the
            // two lower drawers; interpolating at another position's spacing predicts its strip
            // edges.
            var topEquation = new LinearEquation(
                new System.Windows.Point(nextToLastRowFinder.ApproximateFidSpacing, nextToLastRowFinder.TopRowInRawCalibrationSpace),
                new System.Windows.Point(lastRowFinder.ApproximateFidSpacing, lastRowFinder.TopRowInRawCalibrationSpace));
            
            var bottomEquation = new LinearEquation(
                new System.Windows.Point(nextToLastRowFinder.ApproximateFidSpacing, nextToLastRowFinder.BottomRowInRawCalibrationSpace),
                new System.Windows.Point(lastRowFinder.ApproximateFidSpacing, lastRowFinder.BottomRowInRawCalibrationSpace));

            var correctedList = new List<WhiteStripCorrected>();
            for(var dwrPos = 0; dwrPos < 14; dwrPos++) { 
                
               // Supplied spacings, when given, must cover indexes 0 to 13; otherwise the
               // position's approximate spacing is used.
               double fidSpacing = drawerFidSpacings?[dwrPos] ?? CalibrationConstants.Fid.GetApproximatePixelSpacing(dwrPos);
               int calibrationRawTop, calibrationRawBottom;
               // Positions up to and including the top finder's reuse its measured rows; later
               // ones use the fitted lines.
               if (dwrPos > topFinder.DrawerPosition)
               {
                   calibrationRawTop = topEquation.InterpolateAndRound(fidSpacing);
                   calibrationRawBottom = bottomEquation.InterpolateAndRound(fidSpacing);
               }
               else
               {
                   calibrationRawTop = topFinder.TopRowInRawCalibrationSpace;
                   calibrationRawBottom = topFinder.BottomRowInRawCalibrationSpace;
               }
               
               // Rows to trim from the window's top and bottom so only the strip, padded by 8,
               // remains, clamped at 0. With origin 128, raw top 150 and raw bottom 330, the
               // cut-ins are 150+8-128 = 30 and 128+256-322 = 62.
               var localTop = Math.Max(calibrationRawTop + 8 - drawerLocalOrigin, 0);
               var localBottom = Math.Max(drawerLocalOrigin + 256 - (calibrationRawBottom - 8), 0);
               var globalOrigin = topFinder.CalImage.Origin.Y + drawerLocalOrigin;
               // Finder for exactly this position, or null when none of the three measured it.
               var correctedShift = new WhiteStripCorrected(finders.FirstOrDefault(f => f.DrawerPosition == dwrPos), localTop, localBottom, globalOrigin);
               correctedList.Add(correctedShift);
            }
            

            return correctedList;
        }

        private int CalculateCameraViewShift(WhiteStripFinder drawer, int cameraRoiTop)
        {
            var shift = 0;
            var cameraRoiBottom = cameraRoiTop + 256;
            var drawerTopWithPadding = drawer.TopRowInRawCalibrationSpace + 8;
            var drawerBottomWithPadding = drawer.BottomRowInRawCalibrationSpace - 8;
            // Shifts only when the padded strip overhangs one end of the window; a strip inside
            // the window, or covering both ends, gives 0.
            if (
                (drawerTopWithPadding < cameraRoiTop && drawerBottomWithPadding < cameraRoiBottom) ||
                (drawerBottomWithPadding > cameraRoiBottom && drawerTopWithPadding > cameraRoiTop)
            ) {
                var cutOffTop = drawerTopWithPadding - cameraRoiTop;
                var cutOffBottom = drawerBottomWithPadding - (cameraRoiBottom);
                // Off the top both differences are negative and Max picks the smaller move up; off
                // the bottom Min picks the smaller move down. Example: window 100–356, padded
                // strip 80–300 give -20 and -56, so the shift is -20 and the window becomes
                // 80–336.
                if (cutOffTop < 0)
                {
                    //Drawer is off the top
                    shift = Math.Max(cutOffTop, cutOffBottom);
                }
                else
                {
                    //Drawer is off the bottom
                    shift = Math.Min(cutOffTop, cutOffBottom);
                }
            }
            return shift;
        }
    }

}
