/*
 * Computes per-channel colour gains for a camera from the fiducials found on a calibration strip
 * image. The constructor averages the raw Bayer pixel values inside a circle around each fid
 * centre, separately for red, green and blue. CalculateColorGains turns those means into a target
 * colour with a fixed hue and saturation and converts target over measured into gains scaled by
 * the image's current analog gains. It then refines the lightness once so that the largest gain
 * lands on the cap, and rounds the result. Text from each stage builds up in the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationStripWhiteBalance
    {
        private const double FID_RADIUS_PERCENT_TO_ANALYZE = 0.5;

        private const double TARGET_HUE = 3.225; // https://www.rapidtables.com/convert/color/hsl-to-rgb.html#more
        private const double TARGET_SAT = 0.1958;


        private CalibrationStripFinder mFinder;
        public RGB ColorGains { get; }
        private StringBuilder mLogInfo = new StringBuilder();

        public CalibrationStripWhiteBalance(CalibrationStripFinder finder)
        {
            mFinder = finder;
            
            var stats = CalculateStats(finder);
            mLogInfo.Append("Stats: " + stats.LogInfo());
            ColorGains = CalculateColorGains(stats);
        }
        
        private RGB CalculateStats(CalibrationStripFinder finder)
        {
            List<FidCandidate> fids = finder.CalibrationStripSegment.SelectMany(c => c.Fids).ToList();
            // For example, with FidSpacing 30 the radius is 30 × 0.6667 × 0.5 / 2, which is about
            // 5 pixels.
            var radiusToAnalyze = (finder.FidSpacing * 0.6666666666666666) * FID_RADIUS_PERCENT_TO_ANALYZE / 2; // 0.6666 is a magic number relating the distance between fids to the pixel width
            int red = 0;
            int redCount = 0;
            int green = 0;
            int greenCount = 0;
            int blue = 0;
            int blueCount = 0;
            
            foreach (var fid in fids)
            {
                // Floor and ceiling widen the box so it covers the whole circle, and the distance
                // test below trims it back; with centre X 10.3 and radius 5 the box runs from x 5
                // to 16.
                var minX = (int)Math.Floor(fid.Center.X - radiusToAnalyze);
                var maxX = (int)Math.Ceiling(fid.Center.X + radiusToAnalyze);

                var minY = (int)Math.Floor(fid.Center.Y - radiusToAnalyze);
                var maxY = (int)Math.Ceiling(fid.Center.Y + radiusToAnalyze);

                for (int x = minX; x <= maxX; x++)
                {
                    for (int y = minY; y <= maxY; y++)
                    {
                        if (fid.Distance(x, y) <= radiusToAnalyze)
                        {
                            // Gives the row-major index into the raw image, with the row length
                            // taken from finder.Resolution.Width.
                            int subscript = x + y * finder.Resolution.Width;
                            // GetPixelColor takes the row first and then the column.
                            var pixelColor = BayerIndices.GetPixelColor(y, x);
                            switch (pixelColor)
                            {
                                case BayerIndices.PixelColor.Blue:
                                    blue += finder.CalImage.ImageData_Raw[subscript];
                                    blueCount++;
                                    break;
                                case BayerIndices.PixelColor.Green1:
                                // Both green sites are pooled into one green mean.
                                case BayerIndices.PixelColor.Green2:
                                    green += finder.CalImage.ImageData_Raw[subscript];
                                    greenCount++;
                                    break;
                                case BayerIndices.PixelColor.Red:
                                    red += finder.CalImage.ImageData_Raw[subscript];
                                    redCount++;
                                    break;
                            }
                        }
                    }
                }
            }

            // Integer division truncates each mean; for example, a sum of 1005 over 10 pixels
            // gives 100.
            var result = new RGB(red / redCount, green / greenCount, blue / blueCount);

            return result;
        }

        private RGB CalculateColorGains(RGB stats)
        {
            // The channel means are scaled to 0–1 and their midpoint is used as the starting
            // lightness; for means (100,150,200) that gives max 0.784, min 0.392 and lightness
            // 0.588.
            var max = Math.Max(stats.Red, Math.Max(stats.Green, stats.Blue)) / 255.0;
            var min = Math.Min(stats.Red, Math.Min(stats.Green, stats.Blue)) / 255.0;
            var startingLightness = (max + min) / 2;
            
            var approxRGBVals = LightnessToRedGreenBlue(startingLightness);
            var approxGains = AdjustedRGBGainsFromAdjustedRGBValues(approxRGBVals, stats);
            
            mLogInfo.Append($" Round 1: Lightness={startingLightness:0.00}; Target={approxRGBVals.LogInfo()} Gains={approxGains.LogInfo()}");

            // Each gain is proportional to its target value, because the measured mean and the
            // analog gain are fixed. So scaling the largest channel's target by maxGain over its
            // gain gives the value that would make that gain exactly 31, and each branch turns
            // that value back into a lightness.
            var maxGain = 31.0;
            double targetLight;
            if (approxGains.Red >= approxGains.Green && approxGains.Red >= approxGains.Blue )
            {
                // there seems to be two possible ranges for target light. I'll test with each and use the one that is within +/-1 of max gain.
                var targetLight0 = approxRGBVals.Red * maxGain / approxGains.Red;
                // Red is L - C/2, which equals L(1 - S) when L ≤ 0.5 and L(1 + S) - S above that;
                // these two lines invert each case.
                var fromHue0 = targetLight0 / (1 - Math.Abs(TARGET_SAT));  // derived from original colorspace math
                var fromHue1 = (targetLight0 + TARGET_SAT) / (1 + TARGET_SAT);  // derived from original colorspace math
                targetLight = Math.Min(fromHue0, fromHue1);
            }
            else if (approxGains.Green >= approxGains.Blue)
            {
                var targetLight0 = approxRGBVals.Green * maxGain / approxGains.Green;
                // Green is L + C(k - 0.5), where k = 1 - |h' mod 2 - 1|; this term is S(2k - 1),
                // which gives L(1 + t) for the low range and L + (1 - L)t for the high range.
                var targetLight1 = 2.0 * TARGET_SAT * (0.5 - Math.Abs(TARGET_HUE % 2.0 - 1.0));
                var fromHue0 = targetLight0 / (1 + targetLight1);  // derived from original colorspace math
                var fromHue1 = (targetLight0 - targetLight1) / (1 - targetLight1);
                targetLight = Math.Max(fromHue0, fromHue1);
            }
            else
            {
                var targetLight0 = approxRGBVals.Blue * maxGain / approxGains.Blue;
                // Blue is L + C/2, which equals L(1 + S) for the low range and L(1 - S) + S for
                // the high range.
                var fromHue0 = targetLight0 / (1 + TARGET_SAT);  // derived from original colorspace math
                var fromHue1 = (targetLight0 - TARGET_SAT) / (1 - TARGET_SAT);  // derived from original colorspace math
                targetLight = Math.Max(fromHue0, fromHue1);
            }

            // Round two rebuilds the target colour and gains at the refined lightness.
            approxRGBVals = LightnessToRedGreenBlue(targetLight);
            approxGains = AdjustedRGBGainsFromAdjustedRGBValues(approxRGBVals, stats);
            
            mLogInfo.Append($" Round 2: Lightness={targetLight:0.00}; Target={approxRGBVals.LogInfo()} Gains={approxGains.LogInfo()}");
            // Each gain is rounded half away from zero and then capped, so 30.5 becomes 31 and
            // 33.2 is capped to 31.
            return new RGB((int)Math.Min(maxGain, Math.Round(approxGains.Red, MidpointRounding.AwayFromZero)),
                           (int)Math.Min(maxGain, Math.Round(approxGains.Green, MidpointRounding.AwayFromZero)),
                           (int)Math.Min(maxGain, Math.Round(approxGains.Blue, MidpointRounding.AwayFromZero)));
        }

        private RGB LightnessToRedGreenBlue(double lightness) // https://www.rapidtables.com/convert/color/hsl-to-rgb.html#more
        {
            
            // These are the standard HSL chroma, X and m terms at the fixed saturation. Since X ≤
            // C, red gets the smallest value m and blue the largest value C + m.
            double C = (1 - Math.Abs(2*lightness - 1.0)) * TARGET_SAT;
            var h_prime = TARGET_HUE; // we've pre-transformed this in the constants
            double X = C  * (1 - Math.Abs(h_prime % 2.0 - 1.0));
            double m = lightness - (C / 2);
            return new RGB(m, X + m, C + m);
        }
        
        private RGB AdjustedRGBGainsFromAdjustedRGBValues(RGB newRGB, RGB stats)
        {
            // The mask keeps the values 0 to 63.
            var redGainAnalog = mFinder.CalImage.RedGainAnalog & 0x3F; // get the last six bits of the gain from the file
            var greenGainAnalog = mFinder.CalImage.GreenGainAnalog & 0x3F; // get the last six bits of the gain from the file
            var blueGainAnalog = mFinder.CalImage.BlueGainAnalog & 0x3F; // get the last six bits of the gain from the file
            
            // The target, on a 0–1 scale, is converted to 0–255 and divided by the measured mean
            // to give the stretch; for example, a target of 0.5 over a mean of 100 gives 1.275,
            // and times an analog gain of 8 that gives 10.2.
            var streachAmountRed = 255.0 * newRGB.Red / stats.Red;
            var streachAmountGreen =  255.0 * newRGB.Green / stats.Green;
            var streachAmountBlue = 255.0 * newRGB.Blue / stats.Blue;
            return new RGB(streachAmountRed * redGainAnalog, streachAmountGreen * greenGainAnalog, streachAmountBlue * blueGainAnalog);
        }

        public string LogInfo()
        {
            return mLogInfo.ToString();
        }
    }

    /// <summary>
    /// Holds the measured means on a 0–255 scale, the target values on a 0–1 scale, and the gains,
    /// all as mutable doubles.
    /// </summary>
    public class RGB
    {
        public double Red;
        public double Green;
        public double Blue;

        public RGB(double r, double g, double b)
        {
            this.Red = r;
            this.Green = g;
            this.Blue = b;
        }

        public string LogInfo()
        {
            return $"R={Red:0.00}; G={Green:0.00}; B={Blue:0.00};";
        }
    }
}
