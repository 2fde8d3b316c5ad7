using System;
using System.ComponentModel;

namespace PhotoInkProcessor
{
    /// <summary>
    /// Size and angle of the sticker frame in InkWindow, which binds to them through
    /// DesignerCanvas.Tag. With ConfineSize on, the sizes stay within the maximum sizes.
    /// </summary>
    public class ConstraintInfo : INotifyPropertyChanged
    {
        private int horizontalSize;
        private int verticalSize;
        private int maxHorizontalSize;
        private int maxVerticalSize;
        private bool confineSize;
        private double angle;

        public event PropertyChangedEventHandler PropertyChanged;

        public int HorizontalSize
        {
            get { return horizontalSize; }
            set
            {
                // Only the upper end is clamped, so zero or negative sizes pass through. With a
                // maximum of 300, setting 450 stores 300.
                horizontalSize = confineSize ? Math.Min(value, maxHorizontalSize) : value;
                Notify("HorizontalSize");
            }
        }

        public int VerticalSize
        {
            get { return verticalSize; }
            set
            {
                verticalSize = confineSize ? Math.Min(value, maxVerticalSize) : value;
                Notify("VerticalSize");
            }
        }

        public int MaxHorizontalSize
        {
            get { return maxHorizontalSize; }
            set
            {
                maxHorizontalSize = value;
                Notify("MaxHorizontalSize");
                // Reassigning the stored size runs the clamp again, so a lower maximum shrinks the
                // current size at once.
                HorizontalSize = horizontalSize;
            }
        }

        public int MaxVerticalSize
        {
            get { return maxVerticalSize; }
            set
            {
                maxVerticalSize = value;
                Notify("MaxVerticalSize");
                VerticalSize = verticalSize;
            }
        }

        public bool ConfineSize
        {
            get { return confineSize; }
            set
            {
                confineSize = value;
                Notify("ConfineSize");
                // Turning confinement on clamps both sizes again. Turning it off leaves already
                // clamped sizes as they are.
                HorizontalSize = horizontalSize;
                VerticalSize = verticalSize;
            }
        }

        /// <summary>
        /// Degrees, clockwise, about the frame's top-left corner.
        /// </summary>
        public double Angle
        {
            get { return angle; }
            set
            {
                angle = value;
                Notify("Angle");
            }
        }

        private void Notify(string propertyName)
        {
            // With no subscribers, changes are simply not announced.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
