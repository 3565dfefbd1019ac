/*
 * Decodes a little-endian binary calibration payload from a camera board into per-drawer
 * calibration records, camera chip settings and top/bottom cut-in arrays, and formats any number
 * of such records into one side-by-side text summary. The payload constructor first calls
 * InitFields so all 14 drawer slots have an offsets array and a transform, then walks one running
 * index through the bytes; the byte layout is defined only by the order of those reads. The raw
 * bytes are kept so CopyFromPayload can decode a fresh, independent instance later. The comparison
 * and slot-height helpers look only at the first NumToolboxDrawers drawers, while the static
 * LogInfo prints one column per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CameraBoard
{
    /// <summary>
    /// Fields are public and mutable, so a decoded instance can drift from the bytes held in
    /// mPayload; CopyFromPayload decodes those bytes again rather than copying the current field
    /// values.
    /// </summary>
    public class CameraCalibrationData
    {
        /// <summary>
        /// Chip values stay null after the default constructor and are all set by the payload
        /// constructor.
        /// </summary>
        public CameraChipConfigData CameraChipConfig;
        /// <summary>
        /// Always sized to MaxToolboxDrawers (14), however many drawers NumToolboxDrawers reports.
        /// </summary>
        public DrawerCalibrationData[] DrawerCalData;
        /// <summary>
        /// Keeps its default value when the payload has no optional tail, and after the default
        /// constructor.
        /// </summary>
        public ImageStorageOptions ImagesToSend;
        /// <summary>
        /// Indexed by position 0..13; LogInfo subtracts top and bottom from MaxCameraHeight to get
        /// a frame height.
        /// </summary>
        public int[] CutInsTop;
        public int[] CutInsBottom;

        public CameraCalibrationData()
        {
            InitFields();
        }

        /// <summary>
        /// Allocates every array and nested object so the payload decoder can assign into them
        /// directly. Without it, writes such as DrawerCalData[j].Offsets[k] would hit null entries.
        /// </summary>
        void InitFields()
        {
            CameraChipConfig = new CameraChipConfigData();
            DrawerCalData = new DrawerCalibrationData[MaxToolboxDrawers];
            CutInsTop = new int[MaxToolboxDrawers];
            CutInsBottom = new int[MaxToolboxDrawers];
            for (var i = 0; i < MaxToolboxDrawers; i++)
            {
                DrawerCalData[i] = new DrawerCalibrationData();
                DrawerCalData[i].Offsets = new int[6];
                DrawerCalData[i].Rcp = new AffineTransform();
            }
        }

        /// <summary>
        /// Reads a fixed sequence of 606 bytes, then an optional 15-byte tail. A shorter payload
        /// raises IndexOutOfRangeException from the array access. C# evaluates operands left to
        /// right, so each index++ in an expression takes the next byte in order.
        /// </summary>
        public CameraCalibrationData(byte[] payload, int cameraId)
        {
            mPayload = payload;
            InitFields();

            int index = 0;
            for (int j = 0; j < MaxToolboxDrawers; j++)
            {
                for (int k = 0; k < 6; k++)
                {
                    // The Int16 cast sign-extends each 16-bit pair. For example, bytes 0xFE,0xFF
                    // give -2 rather than 65534. The loop reads 14 drawers × 6 values × 2 bytes,
                    // which is 168 bytes.
                    DrawerCalData[j].Offsets[k] = (Int16)(payload[index++] | payload[index++] << 8);
                }
            }

            // A 32-bit little-endian integer. Bytes 06,00,00,00 give 6.
            NumSystemCameras = payload[index++] | payload[index++] << 8 | payload[index++] << 16 | payload[index++] << 24;
            // The caller's id is capped at the decoded camera count. For example, cameraId 8 with
            // NumSystemCameras 6 stores 6.
            CameraId = Math.Min(cameraId, NumSystemCameras);

            NumToolboxDrawers = payload[index++] | payload[index++] << 8 | payload[index++] << 16 | payload[index++] << 24;

            for (int j = 0; j < MaxToolboxDrawers; j++)
            {
                // One unsigned byte per drawer slot. GetDrawerConfigSlotHeights and LogInfo treat
                // it as zero-based by adding 1.
                DrawerCalData[j].DrawerPosition = payload[index++];
            }
            // The 14 position bytes plus these 2 put the chip block at byte offset 192.
            index += 2;    // FPGA padding on tool position values
            // These chip fields are unsigned 16-bit values, so they range from 0 to 65535 and are
            // never negative after decoding.
            CameraChipConfig.RowStart = payload[index++] | payload[index++] << 8;
            CameraChipConfig.ColumnStart = payload[index++] | payload[index++] << 8;
            CameraChipConfig.RowSize = payload[index++] | payload[index++] << 8;
            CameraChipConfig.ColumnSize = payload[index++] | payload[index++] << 8;
            // The two 16-bit halves arrive high half first, each half little-endian. Bytes
            // 01,00,34,12 give 0x00010000 | 0x1234 = 0x00011234.
            CameraChipConfig.ShutterWidth = (payload[index++] << 16) | (payload[index++] << 24) | payload[index++] | (payload[index++] << 8);
            CameraChipConfig.RedGain = payload[index++] | (payload[index++] << 8);
            CameraChipConfig.Green1Gain = payload[index++] | (payload[index++] << 8);
            CameraChipConfig.BlueGain = payload[index++] | (payload[index++] << 8);
            CameraChipConfig.Green2Gain = payload[index++] | (payload[index++] << 8);
            CameraChipConfig.TargetIntensity = payload[index++] | (payload[index++] << 8);
            for (int j = 0; j < MaxToolboxDrawers; j++)
            {
                // An unsigned 8.8 fixed-point value. Raw 0x0280 (640) / 256 gives 2.5. Each drawer
                // record here is 24 bytes, so the loop consumes 336 bytes.
                DrawerCalData[j].FidSpacingInPixels = (float)((float)(payload[index++] | payload[index++] << 8)/256);
                // Not sign-extended, unlike Offsets and the cut-ins, so the range is 0 to 65535.
                DrawerCalData[j].DotLocationOffset = payload[index++] | payload[index++] << 8;
                // A signed 32-bit value with 30 fractional bits. 0x40000000 decodes to 1.0 and
                // 0xC0000000 to -1.0.
                DrawerCalData[j].Rcp.Cosine = (double)(payload[index++] | payload[index++] << 8 | payload[index++] << 16 | payload[index++] << 24) / Math.Pow(2, 30);
                DrawerCalData[j].Rcp.Sine = (double)(payload[index++] | payload[index++] << 8 | payload[index++] << 16 | payload[index++] << 24) / Math.Pow(2, 30);
                // Two fractional bits: raw 10 decodes to 2.5 and raw -6 to -1.5.
                DrawerCalData[j].Rcp.DeltaX = (double)(payload[index++] | payload[index++] << 8 | payload[index++] << 16 | payload[index++] << 24) / Math.Pow(2, 2);
                DrawerCalData[j].Rcp.DeltaY = (double)(payload[index++] | payload[index++] << 8 | payload[index++] << 16 | payload[index++] << 24) / Math.Pow(2, 2);
                DrawerCalData[j].IsCalibrated = (payload[index++] | payload[index++] << 8) == 0; //error code 0 signifies calibration succeeded 
                DrawerCalData[j].CanvasWidth = payload[index++] | payload[index++] << 8;
            }
            for (int j = 0; j < MaxToolboxDrawers; j++)
            {
                // Signed 16-bit, like Offsets. The two cut-in loops read 28 bytes each and end at
                // byte 606.
                CutInsTop[j] = (Int16)(payload[index++] | payload[index++] << 8);
            }
            for (int j = 0; j < MaxToolboxDrawers; j++)
            {
                CutInsBottom[j] = (Int16)(payload[index++] | payload[index++] << 8);
            }
            // The resolution and image-option tail is read only when bytes remain after the
            // cut-ins. Once entered, all 15 tail bytes are read.
            if(index < payload.Length)
            {
                for (int j = 0; j < MaxToolboxDrawers; j++)
                {
                    DrawerCalData[j].ResolutionSetting = (ImageResolutionSettings)payload[index++];
                }
                var targetImageOptions = payload[index++];
                // Only the low two bits select the option; the upper six bits of that byte are
                // ignored.
                ImagesToSend = (ImageStorageOptions)(targetImageOptions & 3);
            }

        }

        /// <summary>
        /// Decodes the stored bytes again, so the copy shares no arrays or nested objects with this
        /// instance. CameraId is already capped, so passing it through Math.Min again leaves it
        /// unchanged.
        /// </summary>
        public CameraCalibrationData CopyFromPayload()
        {
            var copy = new CameraCalibrationData(mPayload, CameraId);
            return copy;
        }

        // Returns true if the number of system cameras and  the camera location of
        // all the tool boxes are the same.
        public bool IsConsistentSystemConfig(CameraCalibrationData otherData)
        {
            // The counts are checked first, so the loop below can index the same range in both
            // instances.
            if (this.NumSystemCameras != otherData.NumSystemCameras)
                return false;

            if (this.NumToolboxDrawers != otherData.NumToolboxDrawers)
                return false;

            // Only the first NumToolboxDrawers positions are compared; slots beyond that may
            // differ without affecting the result.
            for (var i = 0; i < NumToolboxDrawers; ++i)
            {
                if (this.DrawerCalData[i].DrawerPosition != otherData.DrawerCalData[i].DrawerPosition)
                    return false;
            }
            return true;
        }

        public List<int> GetDrawerConfigSlotHeights()
        {
            // Requires NumToolboxDrawers of at least 1, because slot 0 is always written. The
            // first height counts slots from zero up to and including the first drawer's position;
            // each later height is the gap to the previous drawer. Positions 0, 3, 7 give heights
            // 1, 3, 4.
            var recipeConfigSlotHeights = new int[NumToolboxDrawers];
            recipeConfigSlotHeights[0] = DrawerCalData[0].DrawerPosition + 1;
            for (var i = 1; i < NumToolboxDrawers; ++i)
            {
                recipeConfigSlotHeights[i] = DrawerCalData[i].DrawerPosition - DrawerCalData[i - 1].DrawerPosition;
            }

            return recipeConfigSlotHeights.ToList();
        }

        /// <summary>
        /// Fixes the size of every per-drawer array and the number of drawer records in the payload
        /// layout.
        /// </summary>
        private const int MaxToolboxDrawers = 14;
        /// <summary>
        /// Caps how many camera columns LogInfo compares and prints from each six-entry Offsets
        /// array.
        /// </summary>
        private const int MaxNumCameras = 6;
        /// <summary>
        /// The frame height LogInfo reports is this value minus the top and bottom cut-ins.
        /// </summary>
        private const int MaxCameraHeight = 256;

        /// <summary>
        /// Null after the default constructor; set only by the payload constructor.
        /// </summary>
        byte[] mPayload;

        /// <summary>
        /// Holds the caller-supplied id after capping to NumSystemCameras, not a value read from
        /// the payload.
        /// </summary>
        public int CameraId;
        public int NumSystemCameras;
        public int NumToolboxDrawers;

        /// <summary>
        /// Nullable fields let an instance act as a partial update: Update copies only the fields
        /// that are set.
        /// </summary>
        public class CameraChipConfigData
        {
            public int? RowStart;
            public int? ColumnStart;
            public int? RowSize;
            public int? ColumnSize;
            public int? ShutterWidth;
            public int? RedGain;
            public int? Green1Gain;
            public int? BlueGain;
            public int? Green2Gain;
            public int? TargetIntensity;

            public int? RowStartImageSpace
            {
                // The result is null unless both RowStart and RowSize are set. RowStart 10 with
                // RowSize 100 gives -110.
                get => (RowStart.HasValue && RowSize.HasValue) ? -RowStart - RowSize : (int?)null;
                set
                {
                    if (RowSize.HasValue)
                    {
                        // The inverse of the getter: a value of -110 with RowSize 100 sets
                        // RowStart back to 10. Assigning null makes RowStart null.
                        RowStart = -value - RowSize;
                    }
                    else
                    {
                        throw new NullReferenceException("RowSize must be defined before setting RowStartImageSpace");
                    }
                }
            }

            public CameraChipConfigData()
            {
            }

            /// <summary>
            /// Copies field by field. The fields are nullable value types, so later changes to
            /// either instance do not affect the other.
            /// </summary>
            public CameraChipConfigData(CameraChipConfigData data)
            {
                ShutterWidth = data.ShutterWidth;
                RowStart = data.RowStart;
                RowSize = data.RowSize;
                ColumnStart = data.ColumnStart;
                ColumnSize = data.ColumnSize;
                BlueGain = data.BlueGain;
                RedGain = data.RedGain;
                Green1Gain = data.Green1Gain;
                Green2Gain = data.Green2Gain;
                TargetIntensity = data.TargetIntensity;
            }

            /* This method applies any non-null values of "update" to the values of this struct*/
            public void Update(CameraChipConfigData update)
            {
                // A null field in update keeps the current value, so Update can overwrite a value
                // but can never clear it back to null.
                ShutterWidth = update.ShutterWidth ?? ShutterWidth;
                RowStart = update.RowStart ?? RowStart;
                RowSize = update.RowSize ?? RowSize;
                ColumnStart = update.ColumnStart ?? ColumnStart;
                ColumnSize = update.ColumnSize ?? ColumnSize;
                BlueGain = update.BlueGain ?? BlueGain;
                RedGain = update.RedGain ?? RedGain;
                Green1Gain = update.Green1Gain ?? Green1Gain;
                Green2Gain = update.Green2Gain ?? Green2Gain;
                TargetIntensity = update.TargetIntensity ?? TargetIntensity;
            }

            /// <summary>
            /// A null field is printed with nothing after its colon, for example "RowSize:;".
            /// </summary>
            public string LogInfo()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("CameraChipConfigData: ");
                builder.Append($"{nameof(RowStart)}:{RowStart};");
                builder.Append($"{nameof(ColumnStart)}:{ColumnStart};");
                builder.Append($"{nameof(RowSize)}:{RowSize};");
                builder.Append($"{nameof(ColumnSize)}:{ColumnSize};");
                builder.Append($"{nameof(ShutterWidth)}:{ShutterWidth};");
                builder.Append($"{nameof(RedGain)}:{RedGain};");
                builder.Append($"{nameof(Green1Gain)}:{Green1Gain};");
                builder.Append($"{nameof(BlueGain)}:{BlueGain};");
                builder.Append($"{nameof(Green2Gain)}:{Green2Gain};");
                builder.Append($"{nameof(TargetIntensity)}:{TargetIntensity};");
                return builder.ToString();
            }
        }

        /// <summary>
        /// LogInfo reads Offsets one entry per camera, indexing it by camera number for up to six
        /// cameras.
        /// </summary>
        public class DrawerCalibrationData
        {
            public int[] Offsets;
            public int CanvasWidth;
            public int DrawerPosition;
            public float FidSpacingInPixels;
            public int DotLocationOffset;
            public AffineTransform Rcp;
            public bool IsCalibrated;
            public ImageResolutionSettings ResolutionSetting;

            public DrawerCalibrationData()
            {
            }
        }

        /// <summary>
        /// A rotation given as a cosine and sine pair, followed by a translation. Nothing requires
        /// the cosine and sine to form a unit pair.
        /// </summary>
        public class AffineTransform
        {
            public virtual string LogInfo()
            {
                return $"{nameof(Cosine)}:{Cosine}; " +
                    $"{nameof(Sine)}:{Sine}; " +
                    $"{nameof(DeltaX)}:{DeltaX}; " +
                    $"{nameof(DeltaY)}:{DeltaY};";
            }

            /// <summary>
            /// Composes two transforms: the result applies affineXtoY first, then affineYtoZ. The
            /// angles add, and the first translation is rotated by the second transform before the
            /// second translation is added. Two 90° rotations (cos 0, sin 1) give cos -1, sin 0.
            /// </summary>
            public static AffineTransform Merge(AffineTransform affineXtoY, AffineTransform affineYtoZ)
            {
                return new AffineTransform
                {
                    Cosine = affineXtoY.Cosine * affineYtoZ.Cosine - affineXtoY.Sine * affineYtoZ.Sine,
                    Sine = affineXtoY.Cosine * affineYtoZ.Sine + affineXtoY.Sine * affineYtoZ.Cosine,
                    DeltaX = affineXtoY.DeltaX * affineYtoZ.Cosine - affineXtoY.DeltaY * affineYtoZ.Sine + affineYtoZ.DeltaX,
                    DeltaY = affineXtoY.DeltaY * affineYtoZ.Cosine + affineXtoY.DeltaX * affineYtoZ.Sine + affineYtoZ.DeltaY,
                };
            }

            public double Cosine;
            public double Sine;
            public double DeltaX;
            public double DeltaY;
        }

        /// <summary>
        /// Returns a table with an 18-character right-aligned label column and one 16-character
        /// column per instance, in enumeration order. An empty input returns only the header and a
        /// notice.
        /// </summary>
        public static string LogInfo(IEnumerable<CameraCalibrationData> allCalInfo)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Camera Calibration Data Summary:");
            if(!allCalInfo.Any())
            {
                builder.AppendLine("No information provided for logging");
                return builder.ToString();
            }

            // Rows are limited to the largest reported drawer and camera counts, capped at 14 and
            // 6 so the indexing stays inside the fixed arrays.
            var highestDrawer = Math.Min(allCalInfo.Max(x => x.NumToolboxDrawers), MaxToolboxDrawers); 
            var highestCamera = Math.Min(allCalInfo.Max(x => x.NumSystemCameras), MaxNumCameras); 

            builder.Append(string.Format("{0,18}", nameof(CameraId)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraId))));
            builder.Append(string.Format("\n{0,18}", nameof(NumSystemCameras)));
            // The row collapses to a single value only when every instance reports the capped
            // maximum. If any instance differs, every value is printed.
            if (allCalInfo.All(x => x.NumSystemCameras == highestCamera))
            {
                builder.Append(string.Format("{0,16}", highestCamera)); ;
            }
            else
            {
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16}", x.NumSystemCameras))));
            }
            builder.Append(string.Format("\n{0,18}", nameof(NumToolboxDrawers)));
            if (allCalInfo.All(x => x.NumToolboxDrawers == highestDrawer))
            {
                builder.Append(string.Format("{0,16}", highestDrawer));
            }
            else
            {
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16}", x.NumToolboxDrawers))));
            }
            builder.Append("\n-- Camera Drawer Offsets (1 indexed) --");
            for (int drawerIndex = 0; drawerIndex < highestDrawer; drawerIndex++)
            {
                builder.Append(string.Format("\n{0,18}", $"Drawer {drawerIndex + 1}"));
                bool valsDifferBetweenCameras = false;
                // Each camera's offset is compared across all instances against the first
                // instance's value. One mismatch in any camera column switches the whole drawer to
                // per-instance rows.
                for (var cameraIndex = 0; cameraIndex < (int)highestCamera; cameraIndex++)
                {
                    var firstVal = allCalInfo.First().DrawerCalData[drawerIndex].Offsets[cameraIndex];
                    if (!allCalInfo.All(x => x.DrawerCalData[drawerIndex].Offsets[cameraIndex] == firstVal))
                    {
                        valsDifferBetweenCameras = true;
                    }
                }
                if (!valsDifferBetweenCameras)
                {
                    builder.Append(string.Join("",
                        allCalInfo.First().DrawerCalData[drawerIndex].Offsets.Take(highestCamera).Select(x => string.Format("{0,16}", x.ToString()))));
                }
                else
                {
                    // In the mismatch case each instance gets its own labelled row, still limited
                    // to highestCamera values.
                    builder.Append("  (!! different values detected between cameras !!)");
                    foreach (var calInfo in allCalInfo)
                    {
                        builder.Append(string.Format("\n{0,18}", $"-Camera {calInfo.CameraId}"));
                        builder.Append(string.Join("",
                        calInfo.DrawerCalData[drawerIndex].Offsets.Take(highestCamera).Select(x => string.Format("{0,16}", x.ToString()))));
                    }
                }
            }

            builder.Append("\n-- Drawer Positions (1 indexed) --");
            for (var drawerIndex = 0; drawerIndex < highestDrawer; drawerIndex++)
            {
                builder.Append(string.Format("\n{0,18}", $"Drawer {drawerIndex + 1}"));
                var firstVal = allCalInfo.First().DrawerCalData[drawerIndex].DrawerPosition;
                if (allCalInfo.All(x => x.DrawerCalData[drawerIndex].DrawerPosition == firstVal))
                {
                    // Positions are shown one-based, so a stored 0 prints as 1.
                    builder.Append(string.Format("{0,16}", firstVal + 1));
                }
                else
                {
                    builder.Append(string.Join("",
                        allCalInfo.Select(x => string.Format("{0,16}", x.DrawerCalData[drawerIndex].DrawerPosition + 1))));
                }
            }

            builder.Append("\n-- Camera Chip Data --");
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.RowStart)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.RowStart))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.ColumnStart)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.ColumnStart))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.RowSize)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.RowSize))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.ColumnSize)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.ColumnSize))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.RedGain)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.RedGain))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.Green1Gain)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.Green1Gain))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.BlueGain)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.BlueGain))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.Green2Gain)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.Green2Gain))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.ShutterWidth)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.ShutterWidth))));
            builder.Append(string.Format("\n{0,18}", nameof(CameraChipConfigData.TargetIntensity)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.CameraChipConfig.TargetIntensity))));
            

            builder.Append("\n-- Drawer Cal Data --");
            for (var drawerIndex = 0; drawerIndex < highestDrawer; drawerIndex++)
            {
                builder.Append($"\n  Drawer {drawerIndex + 1}:");
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.DrawerCalibrationData.IsCalibrated)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16}", x.DrawerCalData[drawerIndex].IsCalibrated))));
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.DrawerCalibrationData.FidSpacingInPixels)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16:0.000}", x.DrawerCalData[drawerIndex].FidSpacingInPixels))));
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.DrawerCalibrationData.DotLocationOffset)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16}", x.DrawerCalData[drawerIndex].DotLocationOffset))));
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.AffineTransform.Cosine)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16:0.000}", x.DrawerCalData[drawerIndex].Rcp.Cosine))));
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.AffineTransform.Sine)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16:0.000}", x.DrawerCalData[drawerIndex].Rcp.Sine))));
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.AffineTransform.DeltaX)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16:0.00}", x.DrawerCalData[drawerIndex].Rcp.DeltaX))));
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.AffineTransform.DeltaY)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16:0.00}", x.DrawerCalData[drawerIndex].Rcp.DeltaY))));
                builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.DrawerCalibrationData.CanvasWidth)));
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0,16}", x.DrawerCalData[drawerIndex].CanvasWidth))));
            }
            builder.Append("\n-- Drawer Cut-ins (Top/Bottom/Frame Height) --");
            // Covers all 14 positions regardless of highestDrawer, because the cut-in arrays are
            // always that long.
            for (var positionIndex = 0; positionIndex < MaxToolboxDrawers; positionIndex++)
            {
                builder.Append($"\n{ $"Position {positionIndex+1}",18}");
                // Frame height is MaxCameraHeight minus both cut-ins. Top 20 and bottom 30 print
                // as "20 / 30 / 206".
                builder.Append(string.Join("",
                    allCalInfo.Select(x => string.Format("{0} / {1} / {2}", 
                    x.CutInsTop[positionIndex],
                    x.CutInsBottom[positionIndex],
                    MaxCameraHeight - x.CutInsTop[positionIndex] - x.CutInsBottom[positionIndex]).PadLeft(16))));
            }
            // Instances decoded without the optional tail show the enum's default value here.
            builder.Append(string.Format("\n{0,18}", nameof(CameraCalibrationData.ImagesToSend)));
            builder.Append(string.Join("",
                allCalInfo.Select(x => string.Format("{0,16}", x.ImagesToSend))));
            return builder.ToString();
        }
    }
}
