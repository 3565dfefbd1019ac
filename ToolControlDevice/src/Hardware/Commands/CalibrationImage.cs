/*
 * Parses a camera calibration frame. A fixed little-endian header at the start of the byte array
 * fills the properties, and everything after the first HeaderSize bytes is copied out as raw image
 * data. LogInfo formats the parsed fields for logging.
 */
using System;
using System.Drawing;
using System.Text;
using Common;

namespace ToolControlDevice.Hardware.Commands
{
    public class CalibrationImage
    {
        #region Public fields

        public int CameraId { get; }

        public byte[] ImageData_Raw { get; }

        public byte HeaderType { get; }
        public byte HeaderSize { get; }

        public int ColumnStart { get; }

        public int RowStart { get; }
        /// <summary>
        /// X is the column start, and Y is the negated row start minus the height: ColumnStart 100,
        /// RowStart 50 and height 480 give (100, -530).
        /// </summary>
        public Point Origin => 
            new Point(ColumnStart, -RowStart - Resolution.Height);

        public Size Resolution { get; }

        public byte NumFrames { get; }

        public int OffsetY { get; }

        public int Exposure { get; }

        public int FrameTime { get; }

        public int Frequency { get; }

        public byte RedGainAnalog { get; }
        public byte RedGainDigital { get; }

        public byte GreenGainAnalog { get; }
        public byte GreenGainDigital { get; }

        public byte BlueGainAnalog { get; }
        public byte BlueGainDigital { get; }

        /// <summary>
        /// Integer arithmetic throughout. A width of 640 gives (640 + 1) / 2 = 320, plus 450 is
        /// 770, which beats the floor of 486. With Exposure 10000 the result is (10000 + 426) /
        /// 1540 = 6.
        /// </summary>
        public int ShutterWidth => (Exposure + 426) / (2 * Math.Max((((Resolution.Width + 1) / 2) + 450), 486));

        #endregion


        #region Public methods 

        /// <summary>
        /// Needs at least 31 bytes, because the header fields are read from fixed indices 0 to 30
        /// whatever HeaderSize says. HeaderSize must not exceed the array length.
        /// </summary>
        public CalibrationImage(byte[] data, int cameraId)
        {
            CameraId = cameraId;

            HeaderType = data[0];
            HeaderSize = data[1];
            // Two-byte fields are little-endian: bytes 0x80 then 0x02 at indices 2 and 3 give a
            // width of 0x0280 = 640.
            Resolution = new Size((data[3] << 8) | data[2],
                                  (data[5] << 8) | data[4]);
            ColumnStart = (data[7] << 8) | data[6];
            RowStart = (data[9] << 8) | data[8];
            NumFrames = data[10];
            OffsetY = (data[12] << 8) | data[11];
            // Four-byte fields are little-endian too. The top byte lands in the sign bit of int,
            // so a top byte of 0x80 or more yields a negative value.
            Exposure = (data[16] << 24) | (data[15] << 16) | (data[14] << 8) | data[13];
            FrameTime = (data[20] << 24) | (data[19] << 16) | (data[18] << 8) | data[17];
            Frequency = (data[24] << 24) | (data[23] << 16) | (data[22] << 8) | data[21];

            RedGainAnalog = data[25];
            RedGainDigital = data[26];
            GreenGainAnalog = data[27];
            GreenGainDigital = data[28];
            BlueGainAnalog = data[29];
            BlueGainDigital = data[30];

            ImageData_Raw = new byte[data.Length - HeaderSize];
            Array.Copy(data, HeaderSize, ImageData_Raw, 0, ImageData_Raw.Length);
        }

        public string LogInfo()
        {
            // Appends each field as "Name: value; ", ending with the derived ShutterWidth; Origin
            // and Resolution use their System.Drawing ToString forms.
            StringBuilder calibrationContent = new StringBuilder();
            calibrationContent.Append(string.Format("{0}: {1}; ", "CameraId", CameraId));
            calibrationContent.Append(string.Format("{0}: {1}; ", "HeaderType", HeaderType));
            calibrationContent.Append(string.Format("{0}: {1}; ", "HeaderSize", HeaderSize));
            calibrationContent.Append(string.Format("{0}: {1}; ", "Resolution", Resolution));
            calibrationContent.Append(string.Format("{0}: {1}; ", "Origin", Origin));
            calibrationContent.Append(string.Format("{0}: {1}; ", "NumFrames", NumFrames));
            calibrationContent.Append(string.Format("{0}: {1}; ", "OffsetY", OffsetY));
            calibrationContent.Append(string.Format("{0}: {1}; ", "Exposure", Exposure));
            calibrationContent.Append(string.Format("{0}: {1}; ", "FrameTime", FrameTime));
            calibrationContent.Append(string.Format("{0}: {1}; ", "Frequency", Frequency));
            calibrationContent.Append(string.Format("{0}: {1}; ", "RedGainAnalog", RedGainAnalog));
            calibrationContent.Append(string.Format("{0}: {1}; ", "RedGainDigital", RedGainDigital));
            calibrationContent.Append(string.Format("{0}: {1}; ", "GreenGainAnalog", GreenGainAnalog));
            calibrationContent.Append(string.Format("{0}: {1}; ", "GreenGainDigital", GreenGainDigital));
            calibrationContent.Append(string.Format("{0}: {1}; ", "BlueGainAnalog", BlueGainAnalog));
            calibrationContent.Append(string.Format("{0}: {1}; ", "BlueGainDigital", BlueGainDigital));
            calibrationContent.Append(string.Format("{0}: {1}; ", "ShutterWidth", ShutterWidth));
            return calibrationContent.ToString();
        }

        #endregion
    }
}
