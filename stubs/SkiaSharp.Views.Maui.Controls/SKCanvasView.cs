// Stand-in for SKCanvasView of the SkiaSharp.Views.Maui.Controls package, which is not served here.
// MAUI has no Linux platform, so there is no native canvas: InvalidateSurface() draws on an
// off-screen SkiaSharp surface of the view's size and raises PaintSurface with it.
using Microsoft.Maui.Controls;

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        const int DefaultWidth = 400;
        const int DefaultHeight = 300;

        public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

        public void InvalidateSurface()
        {
            int width = PixelSize(WidthRequest, Width, DefaultWidth);
            int height = PixelSize(HeightRequest, Height, DefaultHeight);
            var info = new SKImageInfo(width, height);
            using var surface = SKSurface.Create(info);
            surface.Canvas.Clear(SKColors.Transparent);
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            surface.Canvas.Flush();
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        static int PixelSize(double requested, double actual, int fallback)
        {
            if (requested > 0)
                return (int)Math.Ceiling(requested);
            if (actual > 0)
                return (int)Math.Ceiling(actual);
            return fallback;
        }
    }
}
