// Stand-in for SKPaintSurfaceEventArgs of the SkiaSharp.Views.Maui packages, which are not served here:
// the surface and image info that SKCanvasView.InvalidateSurface() hands to PaintSurface.
namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
