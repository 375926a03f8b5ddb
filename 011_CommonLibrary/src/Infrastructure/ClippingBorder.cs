using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonLibrary.Infrastructure
{
    /// <summary>
    /// Used to create a border with rounded corners and child elements that do 
    /// not overlap this border.
    /// </summary> 
    public class ClippingBorder : Border
    {
        private object _oldClip;
        private readonly RectangleGeometry _clipRect = new RectangleGeometry(); 

        /// <summary> 
        /// Renders the control and applies the clipping geometry to the child. 
        /// </summary> 
        /// <param name="dc">Is given context for drawing</param> 
        protected override void OnRender(DrawingContext dc)
        {
            // The clip is rebuilt before every render, so it follows the current size, corner
            // radius and border thickness.
            OnApplyChildClip();
            base.OnRender(dc);
        }

        /// <summary> 
        /// Gets or sets the single child element of the border. 
        /// </summary> 
        /// <returns>The single child element of the border. The default is null.</returns> 
        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                // When the child is swapped, the outgoing child gets back the Clip value it had
                // before, and the incoming child's own local Clip is saved so it can be restored
                // later.
                if (Child != value)
                {
                    if (Child != null)
                        Child.SetValue(ClipProperty, _oldClip);

                    _oldClip = (value != null) ? value.ReadLocalValue(ClipProperty) : null;

                    base.Child = value;
                }
            }
        }

        /// <summary> 
        /// Applies clipping geometry that follows the rounded corners of the border. 
        /// </summary> 
        protected virtual void OnApplyChildClip()
        {
            UIElement child = Child;
            if (child != null)
            {
                // Halving the border thickness makes the clip follow the inner edge of the stroke,
                // e.g. corner 10 and thickness 4 give radius 8. The top-left corner sets all four
                // corners, and the value never drops below 0.
                _clipRect.RadiusY = _clipRect.RadiusX = Math.Max(0.0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                _clipRect.Rect = new Rect(Child.RenderSize);
                child.Clip = _clipRect;
            }
        }
    }
}
