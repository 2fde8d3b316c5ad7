using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PhotoLib
{
    /// <summary>
    /// A photo or video in a watched folder.
    /// </summary>
    public class Photo
    {
        public string FullPath { get; set; }

        public DateTime FileTimeStamp { get; set; }

        public bool IsVideo { get; set; }

        /// <summary>
        /// The thumbnail file that the grid shows.
        /// </summary>
        public string ThumbImage { get; set; }

        /// <summary>
        /// The smaller copy that the photo view shows in performance mode.
        /// </summary>
        public string PerfImage { get; set; }

        /// <summary>
        /// The grid's Image for this photo, once it is loaded.
        /// </summary>
        public Image DisplayImage { get; set; }

        /// <summary>
        /// The name of the effect chosen in the photo view; null for none.
        /// </summary>
        public string CurrentEffect { get; set; }

        public void GetThumbnail(IAppConfig config)
        {
            ThumbImage = ImageHelper.MakeThumbnail(FullPath);
        }

        public void GetDetailImageForPerformanceMode(IAppConfig config)
        {
            if (config.UsePerformance)
                PerfImage = ImageHelper.MakeDetailCopy(FullPath, config.DetailsFolder, config.MaxViewableImageSize);
        }

        /// <summary>
        /// Writes newFileName: the photo at its full pixel size with the overlay drawn over it,
        /// encoded by the file's extension. With scaleOverlay the overlay, laid out at the photo's
        /// on-screen size, is stretched over the whole photo; else it is drawn at its own size.
        /// </summary>
        public void ProcessPhotoWithOverlay(IAppConfig config, FrameworkElement overlay, string newFileName, bool scaleOverlay)
        {
            BitmapSource photo = ImageHelper.GetClone(FullPath);
            int width = photo.PixelWidth;
            int height = photo.PixelHeight;
            RenderTargetBitmap result = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);

            DrawingVisual background = new DrawingVisual();
            using (DrawingContext dc = background.RenderOpen())
            {
                dc.DrawImage(photo, new Rect(0, 0, width, height));
            }
            result.Render(background);

            if (scaleOverlay)
                overlay.LayoutTransform = new ScaleTransform(width / overlay.Width, height / overlay.Height);
            overlay.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            overlay.Arrange(new Rect(overlay.DesiredSize));
            result.Render(overlay);

            BitmapEncoder encoder;
            switch (Path.GetExtension(newFileName).ToLower())
            {
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                default:
                    encoder = new JpegBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(result));
            using (FileStream fs = File.Create(newFileName))
            {
                encoder.Save(fs);
            }
        }
    }
}
