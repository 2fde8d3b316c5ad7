using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PhotoLib
{
    /// <summary>
    /// Plays an animated GIF in an Image.
    /// </summary>
    public static class ImageBehavior
    {
        /// <summary>
        /// GIF frames that give no delay are shown this long, as browsers do.
        /// </summary>
        private static readonly TimeSpan DefaultFrameDelay = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Shows source in image; a GIF of several frames plays them with their own delays, over
        /// and over. Null stops any animation and clears the image.
        /// </summary>
        public static void SetAnimatedSource(Image image, ImageSource source)
        {
            image.BeginAnimation(Image.SourceProperty, null);
            image.Source = source;
            BitmapImage bitmap = source as BitmapImage;
            if (bitmap == null || bitmap.UriSource == null)
                return;

            GifBitmapDecoder decoder = new GifBitmapDecoder(bitmap.UriSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count < 2)
                return;

            // A frame may cover only part of the picture, at its own offset, over the frames
            // before it; each key frame is the picture composed so far.
            int width = decoder.Frames[0].PixelWidth;
            int height = decoder.Frames[0].PixelHeight;
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames() { RepeatBehavior = RepeatBehavior.Forever };
            TimeSpan time = TimeSpan.Zero;
            BitmapSource picture = null;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata metadata = (BitmapMetadata)frame.Metadata;
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext dc = visual.RenderOpen())
                {
                    if (picture != null)
                        dc.DrawImage(picture, new Rect(0, 0, width, height));
                    dc.DrawImage(frame, new Rect(Convert.ToDouble(metadata.GetQuery("/imgdesc/Left")), Convert.ToDouble(metadata.GetQuery("/imgdesc/Top")), frame.PixelWidth, frame.PixelHeight));
                }
                RenderTargetBitmap composed = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                composed.Render(visual);
                composed.Freeze();
                picture = composed;

                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(picture, KeyTime.FromTimeSpan(time)));
                // The delay is given in hundredths of a second.
                int delay = Convert.ToInt32(metadata.GetQuery("/grctlext/Delay"));
                time += delay > 0 ? TimeSpan.FromMilliseconds(delay * 10) : DefaultFrameDelay;
            }
            animation.Duration = time;
            image.BeginAnimation(Image.SourceProperty, animation);
        }
    }
}
