// Stand-in for DonutChart of the Microcharts package, which is not served here: draws one ring
// segment per entry, its angle in proportion to the entry's value, with a hole of HoleRadius times
// the ring's radius; with LabelMode.RightOnly each entry's ValueLabel and Label are listed on the right.
using SkiaSharp;

namespace Microcharts
{
    public class DonutChart : Chart
    {
        public float HoleRadius { get; set; } = 0.5f;

        public LabelMode LabelMode { get; set; }

        protected override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.Where(e => e.Value > 0).ToList();
            float total = entries.Sum(e => e.Value!.Value);
            if (total <= 0)
                return;

            using var font = new SKFont(Typeface ?? SKTypeface.Default, LabelTextSize);
            float dotSize = LabelTextSize * 0.8f;
            float labelsWidth = 0;
            if (LabelMode == LabelMode.RightOnly)
            {
                foreach (var entry in entries)
                {
                    float textWidth = Math.Max(font.MeasureText(entry.ValueLabel ?? ""), font.MeasureText(entry.Label ?? ""));
                    labelsWidth = Math.Max(labelsWidth, dotSize + LabelTextSize / 2 + textWidth);
                }
                labelsWidth += Margin;
            }

            float radius = Math.Min(width - labelsWidth - 2 * Margin, height - 2 * Margin) / 2;
            if (radius <= 0)
                return;
            float cx = Margin + radius;
            float cy = height / 2f;
            DrawRing(canvas, entries, total, cx, cy, radius);

            if (LabelMode == LabelMode.RightOnly)
                DrawLabels(canvas, entries, font, dotSize, cx + radius + Margin, cy);
        }

        void DrawRing(SKCanvas canvas, List<ChartEntry> entries, float total, float cx, float cy, float radius)
        {
            var outer = new SKRect(cx - radius, cy - radius, cx + radius, cy + radius);
            float inner = radius * HoleRadius;
            var hole = new SKRect(cx - inner, cy - inner, cx + inner, cy + inner);
            float start = -90;
            foreach (var entry in entries)
            {
                // A full circle as one arc draws nothing, so a lone entry stops just short of it.
                float sweep = Math.Min(entry.Value!.Value / total * 360, 359.99f);
                using var path = new SKPath();
                path.ArcTo(outer, start, sweep, true);
                if (inner > 0)
                    path.ArcTo(hole, start + sweep, -sweep, false);
                else
                    path.LineTo(cx, cy);
                path.Close();
                using var paint = new SKPaint { Color = entry.Color, IsAntialias = true, Style = SKPaintStyle.Fill };
                canvas.DrawPath(path, paint);
                start += sweep;
            }
        }

        void DrawLabels(SKCanvas canvas, List<ChartEntry> entries, SKFont font, float dotSize, float x, float cy)
        {
            float lineHeight = LabelTextSize * 1.2f;
            float rowHeight = 2 * lineHeight + LabelTextSize / 2;
            float y = cy - entries.Count * rowHeight / 2;
            float textX = x + dotSize + LabelTextSize / 2;
            using var paint = new SKPaint { IsAntialias = true };
            foreach (var entry in entries)
            {
                paint.Color = entry.Color;
                canvas.DrawCircle(x + dotSize / 2, y + lineHeight / 2, dotSize / 2, paint);
                paint.Color = entry.ValueLabelColor;
                canvas.DrawText(entry.ValueLabel ?? "", textX, y + LabelTextSize, SKTextAlign.Left, font, paint);
                paint.Color = SKColors.Gray;
                canvas.DrawText(entry.Label ?? "", textX, y + lineHeight + LabelTextSize, SKTextAlign.Left, font, paint);
                y += rowHeight;
            }
        }
    }
}
