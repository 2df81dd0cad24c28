// Stand-in for the LiveCharts WPF views: the drawing half, with no WPF in it. It hands the
// series and axes to the served in-memory charts (SKCartesianChart / SKPieChart), which lay out
// and paint them, and returns the picture as PNG bytes.
using System;
using System.Collections.Generic;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    internal static class ChartRendering
    {
        /// <summary>Draws a cartesian chart of width × height pixels. Null axes mean the chart's own default axes.</summary>
        public static byte[] RenderCartesianPng(
            int width,
            int height,
            IEnumerable<ISeries>? series,
            IEnumerable<ICartesianAxis>? xAxes,
            IEnumerable<ICartesianAxis>? yAxes)
        {
            var chart = new SKCartesianChart
            {
                Width = width,
                Height = height,
                Series = series ?? Array.Empty<ISeries>()
            };
            if (xAxes != null)
                chart.XAxes = xAxes;
            if (yAxes != null)
                chart.YAxes = yAxes;
            return ToPng(chart);
        }

        /// <summary>Draws a pie chart of width × height pixels.</summary>
        public static byte[] RenderPiePng(int width, int height, IEnumerable<ISeries>? series)
        {
            var chart = new SKPieChart
            {
                Width = width,
                Height = height,
                Series = series ?? Array.Empty<ISeries>()
            };
            return ToPng(chart);
        }

        private static byte[] ToPng(InMemorySkiaSharpChart chart)
        {
            using var image = chart.GetImage();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
    }
}
