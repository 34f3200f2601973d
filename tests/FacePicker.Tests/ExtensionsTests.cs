/*
 * Checks conversions of one rectangle (10, 20, 30, 40) between OpenCvSharp, System.Drawing and WPF
 * rectangles, and of its size to a WPF Size, through extension methods from FacePicker.Classes.
 */
using FacePicker.Classes;
using Xunit;

namespace FacePicker.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void RectsConvertBetweenOpenCvDrawingAndWpf()
        {
            var cvRect = new OpenCvSharp.Rect(10, 20, 30, 40);

            Assert.Equal(new System.Drawing.Rectangle(10, 20, 30, 40), cvRect.ToDrawingRect());
            Assert.Equal(cvRect, new System.Drawing.Rectangle(10, 20, 30, 40).ToCvRect());
            Assert.Equal(new System.Windows.Rect(10, 20, 30, 40), cvRect.ToWindowsRect());
            Assert.Equal(new System.Windows.Size(30, 40), cvRect.Size.ToWindowsSize());
            // Fractions are cut off toward zero, not rounded.
            Assert.Equal(cvRect, new System.Windows.Rect(10.9, 20.5, 30.7, 40.99).ToCvRect());
        }
    }
}
