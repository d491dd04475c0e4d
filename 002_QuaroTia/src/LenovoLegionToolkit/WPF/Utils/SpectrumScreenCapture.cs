/*
 * Fills a width-by-height colour grid from the primary screen. It copies the whole screen into a
 * bitmap, scales it down with bicubic interpolation, then reads each pixel into buffer[x, y]. The
 * token is checked between stages and after every pixel, so cancellation stops the work early.
 */
using LenovoLegionToolkit.Lib;
using LenovoLegionToolkit.Lib.Controllers;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace LenovoLegionToolkit.WPF.Utils;

public class SpectrumScreenCapture : SpectrumKeyboardBacklightController.IScreenCapture
{
    private const PixelFormat PIXEL_FORMAT = PixelFormat.Format32bppRgb;

    public void CaptureScreen(ref RGBColor[,] buffer, int width, int height, CancellationToken token)
    {
        // With no primary screen the bounds fall back to default, which has zero width and height.
        // The Bitmap constructor then throws ArgumentException.
        var screen = Screen.PrimaryScreen?.Bounds ?? default;
        
        using var bitmap = new Bitmap(screen.Width, screen.Height, PIXEL_FORMAT);

        using var g = Graphics.FromImage(bitmap);
        g.CopyFromScreen(screen.Left, screen.Top, 0, 0, screen.Size);

        token.ThrowIfCancellationRequested();

        using var outputBitmap = new Bitmap(width, height, PIXEL_FORMAT);
        using var resizeGraphics = Graphics.FromImage(outputBitmap);
        
        resizeGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
        // Drawing into the full width×height rectangle stretches the whole screen. For example,
        // 1920×1080 into 20×6 blends about 96×180 screen pixels into each cell.
        resizeGraphics.DrawImage(bitmap, new Rectangle(0, 0, width, height));
        
        token.ThrowIfCancellationRequested();

        // buffer is indexed [column, row] and must be at least width by height, or the assignment
        // throws IndexOutOfRangeException.
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                var pixel = outputBitmap.GetPixel(i, j);
                buffer[i, j] = new RGBColor(pixel.R, pixel.G, pixel.B);
                token.ThrowIfCancellationRequested();
            }
        }
    }
}
