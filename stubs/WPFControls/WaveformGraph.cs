// Stand-in for the maker's WPFControls library (WPFControls.Waveform.Graph): a plain control drawing signals as lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using SignalProcessing.ObjectModel;

namespace WPFControls.Waveform.Graph
{
    /// <summary>
    /// Draws the loaded signals' points (time across, value up) and, when asked, their labelled cursor pairs. Loading
    /// may run on any thread; drawing happens on the control's own.
    /// </summary>
    public class WaveformGraph : FrameworkElement
    {
        private static readonly Brush[] Colors = { Brushes.RoyalBlue, Brushes.DarkOrange, Brushes.SeaGreen, Brushes.Crimson };
        private readonly object _lock = new object();
        private readonly List<Signal> _signals = new List<Signal>();
        private bool _showCursors;
        private Rect _range = Rect.Empty;

        public WaveformGraph()
        {
            MinHeight = 150;
            ClipToBounds = true;
        }

        /// <summary>
        /// Takes a copy of the signal, in place of those shown or, with keepPrevious, beside them; with showCursors the
        /// signal's cursor pairs are drawn too. The range is fitted to the new points, or kept when they are added to
        /// others (OnAutoRange fits it then). Call Show to draw.
        /// </summary>
        public Task LoadSignal(Signal signal, bool showCursors, bool keepPrevious)
        {
            return Task.Factory.StartNew(() =>
            {
                var copy = new Signal(signal);
                lock (_lock)
                {
                    if (!keepPrevious)
                    {
                        _signals.Clear();
                    }
                    _signals.Add(copy);
                    _showCursors = showCursors;
                    if (!keepPrevious || _range.IsEmpty)
                    {
                        _range = Fit(_signals);
                    }
                }
            });
        }

        /// <summary>
        /// Redraws the graph (from any thread).
        /// </summary>
        public void Show()
        {
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        /// <summary>
        /// Removes every signal and its range.
        /// </summary>
        public void ClearGraph()
        {
            lock (_lock)
            {
                _signals.Clear();
                _range = Rect.Empty;
            }
            Show();
        }

        /// <summary>
        /// Fits the range to the points shown and redraws.
        /// </summary>
        public void OnAutoRange()
        {
            lock (_lock)
            {
                _range = Fit(_signals);
            }
            Show();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var area = new Rect(RenderSize);
            drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), area);
            List<Signal> signals;
            Rect range;
            bool showCursors;
            lock (_lock)
            {
                signals = new List<Signal>(_signals);
                range = _range;
                showCursors = _showCursors;
            }
            if (range.IsEmpty || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }
            double width = range.Width > 0 ? range.Width : 1;
            double height = range.Height > 0 ? range.Height : 1;
            Func<Point, Point> map = p => new Point((p.X - range.X) / width * area.Width, area.Height - (p.Y - range.Y) / height * area.Height);
            for (int s = 0; s < signals.Count; s++)
            {
                if (signals[s].Points.Count < 2)
                {
                    continue;
                }
                var geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(map(signals[s].Points[0]), false, false);
                    context.PolyLineTo(signals[s].Points.Skip(1).Select(map).ToList(), true, false);
                }
                geometry.Freeze();
                drawingContext.DrawGeometry(null, new Pen(Colors[s % Colors.Length], 1), geometry);
                if (showCursors)
                {
                    DrawCursors(drawingContext, signals[s].Cursors, map, area);
                }
            }
        }

        private void DrawCursors(DrawingContext drawingContext, List<CursorsPair> cursors, Func<Point, Point> map, Rect area)
        {
            var pen = new Pen(Brushes.DimGray, 1) { DashStyle = DashStyles.Dash };
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (int i = 0; i < cursors.Count; i++)
            {
                double start = map(new Point(cursors[i].Start, 0)).X;
                double end = map(new Point(cursors[i].End, 0)).X;
                double top = 2 + 14 * (i % 4);
                drawingContext.DrawLine(pen, new Point(start, 0), new Point(start, area.Height));
                drawingContext.DrawLine(pen, new Point(end, 0), new Point(end, area.Height));
                drawingContext.DrawLine(pen, new Point(start, top + 12), new Point(end, top + 12));
                var text = new FormattedText(cursors[i].Label ?? string.Empty, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 11, Brushes.Black, pixelsPerDip);
                drawingContext.DrawText(text, new Point(Math.Min(start, end) + 2, top));
            }
        }

        /// <summary>
        /// The smallest rectangle holding every point, with a tenth of the value span added above and below.
        /// </summary>
        private static Rect Fit(List<Signal> signals)
        {
            List<Point> points = signals.SelectMany(s => s.Points).ToList();
            if (points.Count == 0)
            {
                return Rect.Empty;
            }
            double minY = points.Min(p => p.Y);
            double maxY = points.Max(p => p.Y);
            double margin = (maxY - minY) / 10;
            return new Rect(new Point(points.Min(p => p.X), minY - margin), new Point(points.Max(p => p.X), maxY + margin));
        }
    }
}
