/*
 * Provides an attached string Source property that forwards to an SvgViewbox's Uri Source, so a
 * plain string can be bound to it. On each change the handler turns the new string into a Uri, or
 * clears the source when the string is blank.
 */
using SharpVectors.Converters;
using System;
using System.Windows;

namespace SendSupportMessage.Model.Components
{
    ///<summary>Wrapper class for SvgViewbox
    ///https://stackoverflow.com/questions/35280086/binding-the-source-of-a-svgviewbox-circumventing-error-indexoutofrangeexception
    ///</summary>
    public class SvgViewboxEx : DependencyObject
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(string), typeof(SvgViewboxEx), new PropertyMetadata(null, OnSourceChanged));

        public static string GetSource(DependencyObject obj)
        {
            return (string)obj.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject obj, string value)
        {
            obj.SetValue(SourceProperty, value);
        }

        /// <summary>
        /// For a target that is not an SvgViewbox, the value is stored and nothing else happens. A
        /// non-blank string must be an absolute URI, or the Uri constructor throws.
        /// </summary>
        private static void OnSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var svgViewbox = obj as SvgViewbox;
            if (svgViewbox != null)
            {
                var value = (string)e.NewValue;
                svgViewbox.Source = string.IsNullOrWhiteSpace(value) ? null : new Uri(value);
            }
        }
    }


}
