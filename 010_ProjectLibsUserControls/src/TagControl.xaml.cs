/*
 * Shows a text label as a small tag that raises TagClicked when the mouse button is released over
 * it. The text is copied into two text blocks, one normal and one for the hover state, and
 * TagBackground paints the outer border. The hover rectangle appears only while something
 * subscribes to TagClicked, so a tag with no handler gives no hover feedback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProjectLibsUserControls
{
    public partial class TagControl : UserControl
    {
        public event EventHandler? TagClicked;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TagControl), new PropertyMetadata(TextChangedCallBack));

        /// <summary>
        /// Both the plain and the hover text blocks get the same value, so the label does not
        /// change when the hover rectangle appears.
        /// </summary>
        private static void TextChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TagControl? dobj = sender as TagControl;
            dobj.TextBlock.Text = (string)e.NewValue;
            dobj.TextBlockHover.Text = (string)e.NewValue;
        }


        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(TagControl));
        public TagControl()
        {
            InitializeComponent();
        }

        private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(TagClicked != null)
            {
                TagClicked.Invoke(this, e);
            }
        }

        /// <summary>
        /// Checks for a subscriber on every entry, so a handler attached after the tag is created
        /// turns on the hover effect the next time the pointer enters.
        /// </summary>
        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (TagClicked != null)
            {
                rectHover.Visibility = Visibility.Visible;
            }
        }

        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (TagClicked != null)
            {
                rectHover.Visibility = Visibility.Hidden;
            }
        }


        public Brush TagBackground
        {
            get { return (Brush)GetValue(TagBackgroundProperty); }
            set { SetValue(TagBackgroundProperty, value); }
        }
        /// <summary>
        /// The brush is applied directly to the border. A null value leaves the border without a
        /// background.
        /// </summary>
        public static readonly DependencyProperty TagBackgroundProperty = DependencyProperty.Register("TagBackground", typeof(Brush), typeof(TagControl), new PropertyMetadata(TagBackgroundCallBack));
        private static void TagBackgroundCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TagControl? dobj = sender as TagControl;

            dobj.border.Background = (Brush)e.NewValue;
        }
    }
}
