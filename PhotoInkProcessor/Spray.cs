using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace PhotoInkProcessor
{
    /// <summary>
    /// The spray can: from StartDrawing to StopDrawing it sprays dots around the mouse, within
    /// Radius, onto the InkCanvas. A dot is a small Rectangle outlined with Brush, placed with
    /// InkCanvas.SetLeft and SetTop, which is what InkWindow's eraser and save read.
    /// </summary>
    public class Spray
    {
        private const int TickMilliseconds = 50;

        private readonly InkCanvas canvas;
        private readonly int dotsPerTick;
        private readonly DispatcherTimer timer;
        private readonly Random random = new Random();

        /// <summary>
        /// density is the number of dots a second.
        /// </summary>
        public Spray(int radius, int density, InkCanvas canvas)
        {
            Radius = radius;
            this.canvas = canvas;
            dotsPerTick = Math.Max(1, density * TickMilliseconds / 1000);
            Brush = Brushes.Black;
            timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(TickMilliseconds) };
            timer.Tick += new EventHandler(timer_Tick);
        }

        public Brush Brush { get; set; }

        public int Radius { get; set; }

        public void StartDrawing()
        {
            timer.Start();
        }

        public void StopDrawing()
        {
            timer.Stop();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            Point center = Mouse.GetPosition(canvas);
            for (int i = 0; i < dotsPerTick; i++)
            {
                // The square root spreads the dots evenly over the circle.
                double angle = random.NextDouble() * 2 * Math.PI;
                double distance = Math.Sqrt(random.NextDouble()) * Radius;
                Rectangle dot = new Rectangle() { Width = 1, Height = 1, Stroke = Brush, IsHitTestVisible = false };
                InkCanvas.SetLeft(dot, center.X + distance * Math.Cos(angle));
                InkCanvas.SetTop(dot, center.Y + distance * Math.Sin(angle));
                canvas.Children.Add(dot);
            }
        }
    }
}
