/*
 * Draws a circular progress arc. Percentage is converted to an angle in degrees, and any change to
 * Angle, Radius or SegmentColor redraws the arc through PathRoot, PathFigure and ArcSegment.
 * Setting SmoothPercentage animates Percentage instead of jumping to the new value. The
 * constructor runs InitializeComponent before the first render so that those elements exist.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CommonLibrary.Infrastructure
{
    /// <summary>
    /// Interaction logic for RadialProgressBar.xaml
    /// </summary>
    public partial class RadialProgressBar : UserControl
    {
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(int), typeof(
                RadialProgressBar), new PropertyMetadata(25, OnPropertyChanged));

        public int Radius
        {
            get => (int)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public static readonly DependencyProperty SegmentColorProperty =
            DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(RadialProgressBar),
                new PropertyMetadata(new SolidColorBrush(Colors.Red), OnPropertyChanged));

        public Brush SegmentColor
        {
            get => (Brush)GetValue(SegmentColorProperty);
            set => SetValue(SegmentColorProperty, value);
        }

        /// <summary>
        /// Has no change callback, so a new thickness only affects size and margin at the next
        /// RenderArc call caused by another property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(int), typeof(
                RadialProgressBar), new PropertyMetadata(5));

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(
                RadialProgressBar), new PropertyMetadata(65.0, OnPercentageChanged));

        public double Percentage
        {
            get => (double)GetValue(PercentageProperty);
            set => SetValue(PercentageProperty, value);
        }

        /// <summary>
        /// Clamps values above 100 by writing 100 back, which re-enters this callback once. It then
        /// maps percent to degrees: 65 gives 65 × 360 / 100 = 234.
        /// </summary>
        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            RadialProgressBar radialProgressBar = sender as RadialProgressBar;

            if (radialProgressBar.Percentage > 100) radialProgressBar.Percentage = 100;

            radialProgressBar.Angle = (radialProgressBar.Percentage * 360) / 100;
        }

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(
                RadialProgressBar), new PropertyMetadata(120.0, OnPropertyChanged));

        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public static readonly DependencyProperty SmoothPercentageProperty =
            DependencyProperty.Register("SmoothPercentage", typeof(double), typeof(
                RadialProgressBar), new PropertyMetadata(0.0, OnValueChanged));

        public double SmoothPercentage
        {
            get => (double)GetValue(SmoothPercentageProperty);
            set => SetValue(SmoothPercentageProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Animates from the previous SmoothPercentage to the new one over 250 ms. Each
            // animated Percentage value passes through OnPercentageChanged, so Angle and the arc
            // follow the animation frame by frame.
            DoubleAnimation doubleAnimation = new DoubleAnimation(
                (double)e.OldValue, (double)e.NewValue, new Duration(TimeSpan.FromMilliseconds(250)));

            (d as RadialProgressBar).BeginAnimation(PercentageProperty, doubleAnimation,
                HandoffBehavior.Compose);
        }

        public RadialProgressBar()
        {
            InitializeComponent();

            Angle = (Percentage * 360) / 100;

            // The assignment above already redraws through Angle's callback. This call covers the
            // case where the derived angle (234 by default, replacing Angle's default of 120)
            // equals the current one and no callback fires.
            this.RenderArc();
        }

        private void RenderArc()
        {
            Point startPoint = new Point(Radius, 0);
            Point endPoint = ComputeCartesianCoordinate(Angle, Radius);
            // Shifts from circle-centred to square coordinates. With Radius 25 and Angle 234, the
            // point moves from about (-20.2, 14.7) to (4.8, 39.7).
            endPoint.X += Radius;
            endPoint.Y += Radius;

            PathRoot.Width = (Radius * 2) + StrokeThickness;
            PathRoot.Height = (Radius * 2) + StrokeThickness;

            PathRoot.Margin = new Thickness(StrokeThickness, StrokeThickness, 0, 0);

            // An arc over 180 degrees must take the long way round; otherwise the segment would
            // draw the short arc between the same two points.
            bool largeArc = Angle > 180.0;
            Size outerArcSize = new Size(Radius, Radius);

            PathFigure.StartPoint = startPoint;

            // At 0 or 360 degrees the end rounds to the start point, and an arc segment with
            // identical endpoints draws nothing, so the end is nudged 0.01 to the left.
            if (startPoint.X == Math.Round(endPoint.X) && startPoint.Y == Math.Round(endPoint.Y))
            {
                endPoint.X -= 0.01;
            }

            ArcSegment.Point = endPoint;
            ArcSegment.Size = outerArcSize;
            ArcSegment.IsLargeArc = largeArc;
        }

        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // Subtracting 90 makes 0 degrees point to the top. Because screen y grows downward, 90
            // degrees gives (R, 0), the right side.
            double angleRad = (Math.PI / 180.0) * (angle - 90);

            double x = radius * Math.Cos(angleRad);
            double y = radius * Math.Sin(angleRad);

            return new Point(x, y);
        }

        private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            RadialProgressBar radialProgressBar = sender as RadialProgressBar;
            radialProgressBar.RenderArc();
        }

    }
}
