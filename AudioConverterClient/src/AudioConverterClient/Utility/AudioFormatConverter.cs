/*
 * Converts a Format enum value into its upper-case display label for one-way WPF bindings. Each of
 * the eight listed members maps to its own name, and any other value falls through to a
 * placeholder. Converting back is not supported.
 */
using AudioConverter;
using System;

namespace AudioConverterClient.Utility
{
    public class AudioFormatConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Placeholder returned when no case below matches, such as a Format value outside the
            // eight listed.
            string format = ". . .";

            // A null value makes this unboxing cast throw instead of returning the placeholder.
            switch ((Format)value)
            {
                case Format.AAC:
                    format = "AAC";
                    break;

                case Format.ACM:
                    format = "ACM";
                    break;

                case Format.APE:
                    format = "APE";
                    break;

                case Format.MP2:
                    format = "MP2";
                    break;

                case Format.MP3:
                    format = "MP3";
                    break;

                case Format.OGG:
                    format = "OGG";
                    break;

                case Format.WAV:
                    format = "WAV";
                    break;

                case Format.WMA:
                    format = "WMA";
                    break;
            }

            return format;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must not write back to the source, because this
            // call throws.
            throw new NotImplementedException();
        }

        #endregion IValueConverter Members
    }
}
