using PhotoInkProcessor;
using Xunit;

namespace ElroRio.Tests
{
    public class ConstraintInfoTests
    {
        [Fact]
        public void OnlyConfineSizeKeepsTheFrameWithinTheMaximum()
        {
            ConstraintInfo ci = new ConstraintInfo() { ConfineSize = false, MaxHorizontalSize = 400, MaxVerticalSize = 300 };
            ci.HorizontalSize = 500;
            ci.VerticalSize = 200;
            Assert.Equal(500, ci.HorizontalSize);

            ci.ConfineSize = true;
            Assert.Equal(400, ci.HorizontalSize);
            Assert.Equal(200, ci.VerticalSize);
            ci.HorizontalSize = 450;
            Assert.Equal(400, ci.HorizontalSize);

            // A smaller photo area shrinks a frame that no longer fits.
            ci.MaxVerticalSize = 100;
            Assert.Equal(100, ci.VerticalSize);
        }
    }
}
