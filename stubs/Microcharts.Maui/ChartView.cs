// Stand-in for ChartView of the Microcharts.Maui package, which is not served here: a canvas view
// that draws its Chart whenever its surface is painted; setting Chart repaints it.
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace Microcharts.Maui
{
    public class ChartView : SKCanvasView
    {
        Chart? chart;

        public Chart? Chart
        {
            get => chart;
            set
            {
                chart = value;
                InvalidateSurface();
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
            base.OnPaintSurface(e);
        }
    }
}
