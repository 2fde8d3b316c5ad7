using PhotoInkProcessor;
using Xunit;

namespace ElroRio.Tests
{
    public class ConstraintInfoTests
    {
        [Fact]
        public void ConfineSizeKeepsTheFrameWithinTheMaximum()
        {
            ConstraintInfo ci = new ConstraintInfo() { ConfineSize = true, MaxHorizontalSize = 400, MaxVerticalSize = 300 };
            ci.HorizontalSize = 500;
            ci.VerticalSize = 200;
            Assert.Equal(400, ci.HorizontalSize);
            Assert.Equal(200, ci.VerticalSize);

            // A smaller photo area shrinks a frame that no longer fits.
            ci.MaxVerticalSize = 100;
            Assert.Equal(100, ci.VerticalSize);
        }

        [Fact]
        public void WithoutConfineSizeTheFrameMayOutgrowTheMaximum()
        {
            ConstraintInfo ci = new ConstraintInfo() { ConfineSize = false, MaxHorizontalSize = 400, MaxVerticalSize = 300 };
            ci.HorizontalSize = 500;
            ci.VerticalSize = 600;
            Assert.Equal(500, ci.HorizontalSize);
            Assert.Equal(600, ci.VerticalSize);
        }
    }
}
