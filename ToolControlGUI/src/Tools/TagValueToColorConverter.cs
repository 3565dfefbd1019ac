/*
 * Maps an integer tag value and a numeric converter parameter to a brush for one colour slot in a
 * WPF binding. Convert uses a fixed colour for slots 1 and 9. For slots 2 to 8 it reads a 4-bit
 * colour code from the value's bytes and turns that code into a brush through GetColorBrush. Every
 * other case yields Transparent.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlSystem.Enums;
using System.Globalization;
using System.Text;
using System.Windows;

namespace ToolControlGUI.Tools
{
    public class TagValueToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The value must be a boxed int, or the unboxing cast throws; a value of zero
                // gives Transparent in every slot.
                if ((int) value != 0)
                {
                    int index;
                    // The parameter must be a string; a null or non-numeric parameter makes
                    // TryParse fail, and the result falls through to Transparent.
                    if (int.TryParse((string)parameter, NumberStyles.Integer, culture, out index))
                    {
                        // The sign is dropped before splitting, so -0x321 and 0x321 give the same
                        // colours. On a little-endian machine 0x321 yields the bytes 21 03 00 00:
                        // slot 2 reads nibble 1, slot 3 reads nibble 2, slot 4 reads nibble 3, and
                        // slots 5 to 8 read nibble 0.
                        var bytes = BitConverter.GetBytes(Math.Abs((int) value));
                        if (bytes.Length < 3)
                            return Brushes.Transparent;

                        switch (index)
                        {
                            case 1:
                                return GetColorBrush(TagColors.Green);
                            case 2:
                                return GetColorBrush((TagColors)(bytes[0] & 0xF));
                            case 3:
                                return GetColorBrush((TagColors)((bytes[0] & 0xF0) >> 4));
                            case 4:
                                return GetColorBrush((TagColors)(bytes[1] & 0xF));
                            case 5:
                                return GetColorBrush((TagColors)((bytes[1] & 0xF0) >> 4));
                            case 6:
                                return GetColorBrush((TagColors)(bytes[2] & 0xF));
                            case 7:
                                return GetColorBrush((TagColors)((bytes[2] & 0xF0) >> 4));
                            case 8:
                                return GetColorBrush((TagColors)(bytes[3] & 0xF));
                            case 9:
                                return GetColorBrush(TagColors.Cyan);
                        }
                    }
                }
            }

            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A nibble code that matches none of the six listed colours, including any number outside
        /// the enum, falls through to Transparent.
        /// </summary>
        public static Brush GetColorBrush(TagColors color)
        {
            switch (color)
            {
                case TagColors.Red:        return Brushes.Red;         
                case TagColors.Yellow:       return Brushes.Yellow;      
                case TagColors.Green:  return Brushes.Green;       
                case TagColors.Cyan:          return Brushes.Cyan;        
                case TagColors.Blue:          return Brushes.Blue;        
                case TagColors.Magenta:          return Brushes.Magenta;   
            }
            return Brushes.Transparent;
        }
    }
}
