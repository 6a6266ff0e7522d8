// Stand-in for the ActiproSoftware.Drawing part of the commercial ActiproSoftware.WinUICore.Net20.dll, which no package
// registry serves. Fills, gradients, borders and colour schemes are plain value holders; the stand-in controls paint
// with the colour a fill carries (PrimaryColor) where they paint at all.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ActiproSoftware.Drawing
{
    public enum BackgroundFillRotationType
    {
        None,
        Side,
        FrameBackwardDiagonalToOpposite,
    }

    /// <summary>Base of every fill: knows the colour it mostly paints and can paint a rectangle.</summary>
    public abstract class BackgroundFill
    {
        public BackgroundFillRotationType RotationType { get; set; }

        public abstract Color PrimaryColor { get; }

        public virtual void Draw(Graphics g, Rectangle bounds)
        {
            using (var brush = new SolidBrush(PrimaryColor))
                g.FillRectangle(brush, bounds);
        }
    }

    public class SolidColorBackgroundFill : BackgroundFill
    {
        public SolidColorBackgroundFill() : this(Color.Empty) { }
        public SolidColorBackgroundFill(Color color) { Color = color; }
        public Color Color { get; set; }
        public override Color PrimaryColor => Color;
    }

    public class LinearGradientColorPosition
    {
        public LinearGradientColorPosition() { }
        public LinearGradientColorPosition(Color color, float position) { Color = color; Position = position; }
        public Color Color { get; set; }
        public float Position { get; set; }
    }

    public class TwoColorLinearGradient : BackgroundFill
    {
        public TwoColorLinearGradient() { }
        public TwoColorLinearGradient(Color startColor, Color endColor, float angle)
        {
            StartColor = startColor; EndColor = endColor; Angle = angle;
        }
        public float Angle { get; set; }
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public override Color PrimaryColor => StartColor;

        public override void Draw(Graphics g, Rectangle bounds)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0) return;
            using (var brush = CreateBrush(bounds))
                g.FillRectangle(brush, bounds);
        }

        protected virtual LinearGradientBrush CreateBrush(Rectangle bounds)
        {
            return new LinearGradientBrush(bounds, StartColor, EndColor, Angle);
        }
    }

    public class MultiColorLinearGradient : TwoColorLinearGradient
    {
        public MultiColorLinearGradient() { }
        public MultiColorLinearGradient(Color startColor, Color endColor, float angle) : base(startColor, endColor, angle) { }

        public LinearGradientColorPosition[] IntermediateColors { get; set; } = new LinearGradientColorPosition[0];

        protected override LinearGradientBrush CreateBrush(Rectangle bounds)
        {
            var brush = base.CreateBrush(bounds);
            var stops = IntermediateColors ?? new LinearGradientColorPosition[0];
            if (stops.Length > 0)
            {
                var blend = new ColorBlend(stops.Length + 2);
                blend.Colors[0] = StartColor;
                blend.Positions[0] = 0f;
                for (int i = 0; i < stops.Length; i++)
                {
                    blend.Colors[i + 1] = stops[i].Color;
                    blend.Positions[i + 1] = Math.Max(0f, Math.Min(1f, stops[i].Position));
                }
                blend.Colors[stops.Length + 1] = EndColor;
                blend.Positions[stops.Length + 1] = 1f;
                brush.InterpolationColors = blend;
            }
            return brush;
        }
    }

    public enum SimpleBorderStyle
    {
        None,
        Solid,
        Dotted,
        Dashed,
    }

    /// <summary>A one-pixel border of one style and colour.</summary>
    public class SimpleBorder
    {
        public SimpleBorder() { }
        public SimpleBorder(SimpleBorderStyle style, Color color) { Style = style; Color = color; }
        public SimpleBorderStyle Style { get; set; }
        public Color Color { get; set; }

        public void Draw(Graphics g, Rectangle bounds)
        {
            if (Style == SimpleBorderStyle.None || bounds.Width <= 0 || bounds.Height <= 0) return;
            using (var pen = new Pen(Color))
            {
                if (Style == SimpleBorderStyle.Dotted) pen.DashStyle = DashStyle.Dot;
                if (Style == SimpleBorderStyle.Dashed) pen.DashStyle = DashStyle.Dash;
                g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }
    }

    /// <summary>The Windows XP visual-style colour variants a renderer can be built for.</summary>
    public enum WindowsColorSchemeType
    {
        Unknown,
        WindowsDefault,
        NormalColor,
        HomeStead,
        Metallic,
        Color4,
    }

    /// <summary>A named set of base colours for the renderers.</summary>
    public class WindowsColorScheme
    {
        public WindowsColorScheme(string name, WindowsColorSchemeType type, Color baseColor, Color highlightColor)
        {
            Name = name; SchemeType = type; BaseColor = baseColor; HighlightColor = highlightColor;
        }

        public string Name { get; }
        public WindowsColorSchemeType SchemeType { get; }
        public Color BaseColor { get; }
        public Color HighlightColor { get; }

        public static readonly WindowsColorScheme WindowsDefault =
            new WindowsColorScheme("WindowsDefault", WindowsColorSchemeType.WindowsDefault, SystemColors.Control, SystemColors.Highlight);
        public static readonly WindowsColorScheme MetroLight =
            new WindowsColorScheme("MetroLight", WindowsColorSchemeType.Unknown, Color.FromArgb(239, 239, 242), Color.FromArgb(0, 122, 204));

        public override string ToString() => Name;
    }
}
