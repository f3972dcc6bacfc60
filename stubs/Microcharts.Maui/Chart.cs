// Stand-in for Chart and LabelMode of the Microcharts package, which is not served here: the settings
// that every chart shares, and Draw(), which fills the background and lets the chart draw its entries.
using SkiaSharp;

namespace Microcharts
{
    public enum LabelMode
    {
        None,
        RightOnly,
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = new List<ChartEntry>();

        public float Margin { get; set; } = 20;

        public float LabelTextSize { get; set; } = 16;

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public SKTypeface? Typeface { get; set; }

        // Kept for the callers; this stand-in always draws the finished chart.
        public bool IsAnimated { get; set; }

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        protected abstract void DrawContent(SKCanvas canvas, int width, int height);
    }
}
