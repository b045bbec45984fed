/*
 * Provides an attached Text property that resizes the element it is set on. Each change works out
 * the element's Height and Width from the text length. When the current UI language contains "zh",
 * the height estimate counts each character fully; otherwise it uses about half the characters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace AudioConverterClient.Utility
{
    public static class BorderHelper
    {
        /// <summary>
        /// The default is an empty string, and the property binds two-way by default; every change
        /// runs OnTextPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
        DependencyProperty.RegisterAttached("Text", typeof(string), typeof(BorderHelper), 
        new FrameworkPropertyMetadata(string.Empty,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null value is treated as empty, so the size arithmetic below sees a length of 0.
            string value = (string)e.NewValue ?? string.Empty;

            FrameworkElement fe = d as FrameworkElement;

            if (fe != null)
            {
                int length = 0;


                if (Common.Core.LanguageHelper.Getlanguage.Contains("zh"))
                {
                    length = value.Length + 1;
                }
                else
                {
                    // Integer division: with 14 characters this gives 14/2+3 = 10, which selects
                    // the taller height; 12 characters give 9, which keeps 16.
                    length = value.Length / 2 + 3;
                }

                if (length < 10)
                {
                    fe.Height = 16;
                }
                else
                {
                    fe.Height = 32;
                }

                // Width is 10 per character plus one, capped at 90: 4 characters give 50, and 9 or
                // more give 90.
                fe.Width = value.Length + 1 > 9 ? 90 : (value.Length + 1) * 10;
            }
        }
    }
}
