using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
namespace MusicApp.Controls
{
    /// <summary>
    /// Simple custom Shape that draws circular progress
    /// </summary>
    public class CircularProgress : Shape
    {

        static CircularProgress()
        {
            // Ensure this control inherits Shape-default Stroke, Fill and StrokeThickness
            // In production code it's better to set your own defaults to avoid future confusion
            Brush defaultStroke = new SolidColorBrush(Color.FromArgb(255, 6, 176, 37));
            // A Freezable used as a dependency-property default must be frozen, or WPF rejects it
            // as not free-threaded.
            defaultStroke.Freeze();
            StrokeProperty.OverrideMetadata(typeof(CircularProgress),
                   new FrameworkPropertyMetadata(defaultStroke));

            FillProperty.OverrideMetadata(typeof(CircularProgress),
                   new FrameworkPropertyMetadata(Brushes.Transparent));

            // Also subtracted from the render size in DefiningGeometry, so the stroke stays inside
            // the control.
            StrokeThicknessProperty.OverrideMetadata(typeof(CircularProgress),
                   new FrameworkPropertyMetadata(10.0));
        }

        /// <summary>
        /// Must be declared above ValueProperty, because static fields initialise in text order.
        /// AffectsRender makes every change to Value redraw the arc.
        /// </summary>
        private static FrameworkPropertyMetadata valueMetadata = new FrameworkPropertyMetadata(
                (double)0.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                null,
                CoerceValue);

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(double), typeof(CircularProgress),
            valueMetadata);

        //value of the gauge
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        //Forces Value to be between 0 and 99.999
        //Note, that 100% can't be represented by CircularProgress
        private static object CoerceValue(DependencyObject depObj, object baseVal)
        {
            // At exactly 100 the arc's end point equals its start point and the arc renders
            // nothing. For example, 150 becomes 99.999 and -5 becomes 0.
            return Math.Max(Math.Min((double)baseVal, 99.999), 0.0);
        }

        #region overridden functions

        //This function recalulates the shape every time
        //Value, StrokeThickness Or control size change
        protected override Geometry DefiningGeometry
        {
            // Example: Value 25 gives angle 90 - 90 = 0, so the arc ends at three o'clock.
            get
            {
                //Starting angle. Top of the circle.
                double startingAngle = 90;
                //Calcaulte desired angle from the Value property.
                //90 - appears at top, 360 - full circle
                double angle = 90 - Value / 100.0 * 360;

                //Scale to dimensions
                double width = Math.Max(0, RenderSize.Width - StrokeThickness);
                // The stroke is centred on the path, so removing one thickness keeps half a stroke
                // on each side. A 100x100 control with thickness 10 gets radius 45.
                double height = Math.Max(0, RenderSize.Height - StrokeThickness);

                //Calculate actual coordinates
                double startingAngleXCoord = width / 2 * Math.Cos(startingAngle * Math.PI / 180);
                // Y is subtracted when the points are placed, because screen Y grows downward.
                double startingAngleYCoord = height / 2 * Math.Sin(startingAngle * Math.PI / 180);

                double angleXCoord = width / 2 * Math.Cos(angle * Math.PI / 180);
                double angleYCoord = height / 2 * Math.Sin(angle * Math.PI / 180);

                //Construct geometry
                StreamGeometry geometry = new StreamGeometry();

                using (StreamGeometryContext context = geometry.Open())
                {
                    // Filled but open, so the default transparent Fill shows nothing and only the
                    // arc is stroked.
                    context.BeginFigure(new Point(RenderSize.Width / 2 + startingAngleXCoord,
                                                  RenderSize.Height / 2 - startingAngleYCoord),
                                        true, false);

                    // A large arc is needed past half a turn. Example: Value 60 gives angle -126,
                    // the sweep is 216 > 180, so the large arc is drawn clockwise.
                    context.ArcTo(new Point(RenderSize.Width / 2 + angleXCoord,
                                            RenderSize.Height / 2 - angleYCoord),
                                  new Size(width / 2, height / 2),
                                  0,
                                  (startingAngle - angle) > 180,
                                  SweepDirection.Clockwise,
                                  true,
                                  false);
                }

                return geometry;
            }
        }

        #endregion overridden functions
    }
}
