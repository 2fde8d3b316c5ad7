using System.Windows;
using System.Windows.Controls;
using System.Windows.Media; 
using System; 
using System.Windows.Media.Animation;
  
namespace ElroRioUI
{ 
    public class AnimatedWrapPanel : Panel
    {
        /// <summary>
        /// Each X and Y slide lasts this long whenever layout moves a child.
        /// </summary>
        private TimeSpan _AnimationLength = TimeSpan.FromMilliseconds(200);
        protected override Size MeasureOverride(Size availableSize)
        {
            // First, measure each child with an infinite space available to find out
            // the desired sizing.
            Size childAvailableSize = new Size(
                    double.PositiveInfinity,
                    double.PositiveInfinity);

            double rowWidth = 0;
            double maxHeight = 0;
            double totalHeight = 0;

            foreach (UIElement child in Children)
            { 
				// Children report their natural size; a child wider than the panel still gets a
				// row of its own and overflows.
				child.Measure(childAvailableSize);
                
                // Calculate whether the item can fit in the current row.
                if (rowWidth + child.DesiredSize.Width > availableSize.Width)
                {
                    // Item does not fit onto the current row.  Process the row and
                    // start a new row.
                    totalHeight += maxHeight;
                    rowWidth = 0;
                    maxHeight = 0;
                }

                rowWidth += child.DesiredSize.Width;
                if (child.DesiredSize.Height > maxHeight)
                {
                    maxHeight = child.DesiredSize.Height;
                }
            }

            // Add the last row to the scheme.
            totalHeight += maxHeight;

            // Specify the size that the wrap panel needs to fit all child elements.
            return new Size(
                    double.IsPositiveInfinity(availableSize.Width) ? rowWidth : availableSize.Width,
                    double.IsPositiveInfinity(availableSize.Height) ? totalHeight : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // An empty panel needs no transforms or animations, so the full size is returned
            // unchanged.
            if (Children == null || Children.Count == 0)
            {
                return finalSize;
            }

            TranslateTransform transform = null;

            double rowWidth = 0;
            double maxHeight = 0;
            double totalHeight = 0;


            foreach (UIElement element in Children)
            {

                // A child whose RenderTransform is some other type gets it replaced here, losing
                // that transform.
                transform = element.RenderTransform as TranslateTransform;

                // If this is the first time that arrange has been called on this control, then the children will not have
                // Transforms attached.  We will attach them now.
                if (transform == null)
                {
                    element.RenderTransformOrigin = new System.Windows.Point(0, 0);
                    transform = new TranslateTransform();
                    element.RenderTransform = transform;
                }


                // Calculate whether the item can fit in the current row.
                if (rowWidth + element.DesiredSize.Width > finalSize.Width)
                {
                    // Item does not fit onto the current row.  Process the row and
                    // start a new row.
                    totalHeight += maxHeight;
                    rowWidth = 0;
                    maxHeight = 0;
                }

                // Position the element in the current row.
                element.Arrange(new Rect(0, 0, element.DesiredSize.Width, element.DesiredSize.Height));
                
                // SnapshotAndReplace starts from the current animated value, so a child already moving
                // glides from where it is to the new slot instead of jumping to its old target
                // first, and the animation it replaces is let go rather than held on the property.
                transform.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(rowWidth, _AnimationLength), HandoffBehavior.SnapshotAndReplace); 
                
                transform.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(totalHeight, _AnimationLength), HandoffBehavior.SnapshotAndReplace); 
                

                rowWidth += element.DesiredSize.Width;
                if (element.DesiredSize.Height > maxHeight)
                {
                    maxHeight = element.DesiredSize.Height;
                }
            }

            return finalSize;
        }
    }
} 
