using System;
using System.Drawing;
using System.IO;
using PhotoLib;
using Xunit;

namespace ElroRio.Tests
{
    public class ImageHelperTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ImageHelperTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string MakeImage(string path, int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        private static Size SizeOf(string path)
        {
            using (Image image = Image.FromFile(path))
            {
                return image.Size;
            }
        }

        [Fact]
        public void AspectResizeShrinksToFitKeepingTheAspect()
        {
            int width = 4000, height = 3000;
            ImageHelper.AspectResize(ref width, ref height, 300, 300);
            Assert.Equal(new Size(300, 225), new Size(width, height));

            width = 1000;
            height = 2000;
            ImageHelper.AspectResize(ref width, ref height, 300, 300);
            Assert.Equal(new Size(150, 300), new Size(width, height));

            width = 100;
            height = 50;
            ImageHelper.AspectResize(ref width, ref height, 300, 300);
            Assert.Equal(new Size(100, 50), new Size(width, height));
        }

        [Fact]
        public void ThumbnailIsMadeInTheThumbsFolderOnceAndThenReused()
        {
            string photo = MakeImage(Path.Combine(folder, "a.png"), 600, 400);

            string thumb = ImageHelper.MakeThumbnail(photo);
            Assert.Equal(Path.Combine(folder, "thumbs", "a.png"), thumb);
            Assert.Equal(new Size(300, 200), SizeOf(thumb));

            // One that is there already is used as it is.
            string other = MakeImage(Path.Combine(folder, "b.png"), 600, 400);
            MakeImage(Path.Combine(folder, "thumbs", "b.png"), 10, 10);
            Assert.Equal(new Size(10, 10), SizeOf(ImageHelper.MakeThumbnail(other)));
        }

        [Fact]
        public void DetailCopyFitsTheViewableSizeOrIsThePhotoItself()
        {
            string photo = MakeImage(Path.Combine(folder, "a.png"), 3000, 2000);
            string details = Path.Combine(folder, "details");

            Assert.Equal(photo, ImageHelper.MakeDetailCopy(photo, " ", 1000));

            string copy = ImageHelper.MakeDetailCopy(photo, details, 1000);
            Assert.Equal(Path.Combine(details, "a.png"), copy);
            Assert.Equal(new Size(1000, 667), SizeOf(copy));
        }
    }
}
