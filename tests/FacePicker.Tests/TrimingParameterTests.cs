/*
 * Tests how TrimingParameter turns a print size, Ratio and Position into a crop rectangle around a
 * face and back, into limits on Ratio and Position, and into a saved image size.
 */
using System.Drawing;
using FacePicker.Models;
using Xunit;

namespace FacePicker.Tests
{
    public class TrimingParameterTests
    {
        private static TrimingParameter Param(double width, double height, double ratio, double position)
        {
            return new TrimingParameter { ImageWidth = width, ImageHeight = height, Ratio = ratio, Position = position };
        }

        [Fact]
        public void OuterRectKeepsPrintAspectAndFacePositionAndInnerRectGivesTheFaceBack()
        {
            var param = Param(30, 40, 0.5, 0.25);
            var face = new Rectangle(100, 100, 60, 60);

            // Traced: width 60 / 0.5 = 120, height 120 × 40 / 30 = 160, X = 130 − 60 = 70, Y = 130
            // − 160 / 4 = 90.
            Rectangle outer = param.GetOuterRect(face);

            // The face is half the print width, centred across, with its centre a quarter down.
            Assert.Equal(new Rectangle(70, 90, 120, 160), outer);
            Assert.Equal(face, param.GetInnerRect(outer));
        }

        [Fact]
        public void OuterRectOfALandscapePrintWidensAroundTheFace()
        {
            var param = Param(40, 30, 0.5, 0);

            // Ratio sets the short side: height 60 / 0.5 = 120, width 160; with Position 0 the
            // face is centred, so X = 130 − 80 = 50 and Y = 130 − 60 = 70.
            Assert.Equal(new Rectangle(50, 70, 160, 120), param.GetOuterRect(new Rectangle(100, 100, 60, 60)));
        }

        // Position 0.25 puts the square's centre nearer the top edge, which then limits the ratio.
        [Theory]
        [InlineData(30, 40, 2.0 / 3, 0.3125)]
        [InlineData(40, 30, 0.5, 0.25)]
        public void LimitsOfRatioAndPositionFollowTheShortSide(double width, double height, double maxRatio, double maxPosition)
        {
            var param = Param(width, height, 0.5, 0.25);

            Assert.Equal(maxRatio, param.MaxRatio, 6);
            Assert.Equal(maxPosition, param.MaxPosition, 6);
            Assert.Equal(-maxPosition, param.MinPosition, 6);
        }

        [Fact]
        public void SaveImageSizeIsTheLongSideInMillimetresAtTheDpi()
        {
            // 40 mm is the long side in both cases: 40 / 25.4 × 300 ≈ 472.4, giving 472.
            Assert.Equal(472, Param(30, 40, 0.5, 0).GetSaveImageSize(300));
            Assert.Equal(472, Param(40, 30, 0.5, 0).GetSaveImageSize(300));
        }
    }
}
