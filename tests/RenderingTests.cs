/*
 * xUnit checks on how SelveNor and its path renderer lay out and draw text. Renderer builds a path
 * renderer from a format. Properties takes a fresh effect's defaults, edits the "書式" format in
 * place and swaps in changed properties by name. Render draws them over a white 640×360 frame, and
 * InkCount and Ink measure the pixels that are no longer white. The assertions cover alignment,
 * spacing, weight, corner joins, placement, and the spread from blur and outline.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Cytavik.Effect;
using nicoAE.Plugin.Interface;
using nicoAE.Plugin.Property;
using Xunit;

namespace SelveNor.Tests
{
    public class RenderingTests
    {
        /// <summary>
        /// A renderer set up from a format as SelveNor.MakePath sets it up.
        /// </summary>
        static GDIPathRenderer Renderer(TextFormatData format)
        {
            // Weight is not copied here, so it keeps the renderer's default.
            // PathRendererAppliesTheWeight compares that default against 700.
            return new GDIPathRenderer
            {
                FontName = format.FontName, FontSize = format.FontSize, FontStyle = format.FontStyle, FontCharSet = format.FontCharSet,
                Alignment = format.TextAlignment, LetterSpacing = format.LetterSpacing, LineHeight = format.LineHeight,
            };
        }

        [Fact]
        public void PathRendererAlignsTheShorterLineInsideTheWidest()
        {
            TextFormatData format = new TextFormatData { FontSize = 40 };
            foreach (StringAlignment alignment in new[] { StringAlignment.Near, StringAlignment.Center, StringAlignment.Far })
            {
                format.TextAlignment = alignment;
                GDIPathRenderer renderer = Renderer(format);
                // The text has one wide line and one narrow line, so the narrow line's position
                // inside the extent shows the alignment.
                SizeF extent = renderer.GetTextExtent("WWWW\nI");
                using (GraphicsPath path = renderer.DrawText("WWWW\nI"))
                {
                    RectangleF all = path.GetBounds();
                    // The widest line should fill the extent: its right edge lies between 90% and
                    // 100% of the extent's width.
                    Assert.InRange(all.Right, extent.Width * 0.9f, extent.Width);
                    Assert.InRange(all.Bottom, extent.Height * 0.6f, extent.Height);
                    // Points below half the extent's height belong to the second line, "I". The
                    // next check requires that set to be at least 1 pixel wide and at most 20% of
                    // the extent's width.
                    PointF[] second = path.PathPoints.Where(p => p.Y > extent.Height / 2).ToArray();
                    Assert.NotEmpty(second);
                    float left = second.Min(p => p.X), right = second.Max(p => p.X);
                    Assert.InRange(right - left, 1, extent.Width * 0.2f);
                    float expected = alignment == StringAlignment.Near ? 0 : alignment == StringAlignment.Center ? 0.5f : 1;
                    // This is the centre of "I" as a fraction of the width, expected at 0, 0.5 or
                    // 1 within ±0.1. For example, a centre at 100 in a 200-pixel extent gives 0.5,
                    // which passes only for Center.
                    Assert.InRange((left + right) / 2 / extent.Width, expected - 0.1f, expected + 0.1f);
                }
            }
        }

        [Fact]
        public void LetterSpacingWidensAndLineHeightLengthensTheExtent()
        {
            TextFormatData format = new TextFormatData { FontSize = 40 };
            SizeF plain = Renderer(format).GetTextExtent("新規\nテキスト");
            format.LetterSpacing = 50;
            format.LineHeight = 50;
            SizeF spaced = Renderer(format).GetTextExtent("新規\nテキスト");
            // With 50% spacing, the width must grow by 10% to 50% of the plain width. For example,
            // a 200-pixel width must gain 20 to 100 pixels. The height must grow by 15% to 50%.
            Assert.InRange(spaced.Width - plain.Width, plain.Width * 0.1f, plain.Width * 0.5f);
            Assert.InRange(spaced.Height - plain.Height, plain.Height * 0.15f, plain.Height * 0.5f);
        }

        [Fact]
        public void PathRendererAppliesTheWeight()
        {
            GDIPathRenderer renderer = Renderer(new TextFormatData { FontSize = 40 });
            SizeF regular = renderer.GetTextExtent("WWWW");
            renderer.Weight = 700;
            // Setting Weight to 700 must widen "WWWW" by more than 5%.
            Assert.True(renderer.GetTextExtent("WWWW").Width > regular.Width * 1.05f);
        }

        static IEffectProperty[] Properties(Action<TextFormatData> format, params IEffectProperty[] changes)
        {
            IEffectProperty[] properties = new Cytavik.Effect.SelveNor().GetDefaultProperty();
            // Single throws unless exactly one default is named "書式". The lambda edits that
            // default's value in place in this fresh array.
            format(((TextFormatProperty)properties.Single(p => p.PropertyName == "書式")).TypeSafeValue);
            // The defaults' order is kept. A change whose name matches no default is dropped.
            return properties.Select(p => changes.FirstOrDefault(c => c.PropertyName == p.PropertyName) ?? p).ToArray();
        }

        static Bitmap Render(Cytavik.Effect.SelveNor effect, IEffectProperty[] properties)
        {
            Bitmap frame = new Bitmap(640, 360);
            using (Graphics g = Graphics.FromImage(frame)) g.Clear(Color.White);
            return effect.ProcessingImage(frame, properties);
        }

        static int InkCount(Bitmap frame)
        {
            int count = 0;
            for (int y = 0; y < frame.Height; y++)
                for (int x = 0; x < frame.Width; x++)
                    if (frame.GetPixel(x, y).ToArgb() != Color.White.ToArgb()) count++;
            return count;
        }

        [Fact]
        public void ProcessingImageJoinsTheStrokeByEdgeType()
        {
            Cytavik.Effect.SelveNor effect = new Cytavik.Effect.SelveNor();
            // Initialize is called with a null host and null media info, so this test needs the
            // effect to accept them.
            effect.Initialize(null, null);
            foreach (int overSampling in new[] { 0, 1 })
            {
                int[] ink = new[] { EdgeTypes.Miter, EdgeTypes.Rounded, EdgeTypes.Bevel }.Select(edge => InkCount(Render(effect,
                    Properties(f => { f.FontSize = 30; f.OverSampling = overSampling; f.EdgeType = (int)edge; },
                        new StringProperty("テキスト", "WWW"), new SingleProperty("太さ", 8, 1000, 0))))).ToArray();
                // At an outline of 8 the ink counts must fall from miter to rounded to bevel. The
                // message lists the three counts when the assertion fails.
                Assert.True(ink[0] > ink[1] && ink[1] > ink[2], string.Join(", ", ink));
            }
        }

        /// <summary>
        /// The bounds of the pixels that are no longer white.
        /// </summary>
        static Rectangle Ink(Bitmap frame)
        {
            // The bounds start inverted, so a frame with no ink yields FromLTRB(640, 360, 0, 0).
            // The opacity check relies on that result.
            int left = frame.Width, top = frame.Height, right = -1, bottom = -1;
            for (int y = 0; y < frame.Height; y++)
            {
                for (int x = 0; x < frame.Width; x++)
                {
                    if (frame.GetPixel(x, y).ToArgb() == Color.White.ToArgb()) continue;
                    left = Math.Min(left, x); right = Math.Max(right, x);
                    top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                }
            }
            // One is added so that right and bottom are exclusive.
            return Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        [Fact]
        public void ProcessingImagePlacesTheTextByPositionAndOffset()
        {
            Cytavik.Effect.SelveNor effect = new Cytavik.Effect.SelveNor();
            effect.Initialize(null, null);
            Rectangle centred = Ink(Render(effect, Properties(f => f.FontSize = 30)));
            // With the default anchor the ink is centred within about 10 pixels of (320, 180).
            Assert.InRange((centred.Left + centred.Right) / 2, 310, 330);
            Assert.InRange((centred.Top + centred.Bottom) / 2, 170, 190);

            Rectangle topLeft = Ink(Render(effect, Properties(f => { f.FontSize = 30; f.PositionAlignment = (int)PositionAlign.TopLeft; },
                new PointFProperty("オフセット", new PointF(100, 50), 1000, -1000, 1000, -1000))));
            Assert.InRange(topLeft.Left, 100, 110);
            Assert.InRange(topLeft.Top, 50, 65);
            // The anchor and offset may move the text but must not change the size of its ink.
            Assert.Equal(centred.Size, topLeft.Size);

            Rectangle bottomRight = Ink(Render(effect, Properties(f => { f.FontSize = 30; f.PositionAlignment = (int)PositionAlign.BottomRight; })));
            Assert.InRange(bottomRight.Right, 630, 640);
            // BottomRight with no offset must put the ink against the frame's right and bottom
            // edges.
            Assert.InRange(bottomRight.Bottom, 345, 360);
        }

        [Fact]
        public void ProcessingImageLeavesTheFrameAtOpacityZeroAndSpreadsWithBlurOrEdge()
        {
            Cytavik.Effect.SelveNor effect = new Cytavik.Effect.SelveNor();
            effect.Initialize(null, null);
            // At "透過度" 0 nothing is drawn, so Ink returns the inverted empty bounds.
            Assert.Equal(Rectangle.FromLTRB(640, 360, 0, 0), Ink(Render(effect, Properties(f => { }, new SingleProperty("透過度", 0, 100, 0)))));

            Rectangle sharp = Ink(Render(effect, Properties(f => f.FontSize = 30)));
            foreach (IEffectProperty spread in new[] { new SingleProperty("ぼかし", 6, 200, 0), new SingleProperty("縁太さ", 8, 1000, 0) })
            {
                Rectangle wide = Ink(Render(effect, Properties(f => f.FontSize = 30, spread, new ColorProperty("縁カラー", Color.Red))));
                // Both a blur of 6 and an outline of 8 must push the ink 3 to 8 pixels further
                // left and down than the sharp text.
                Assert.InRange(sharp.Left - wide.Left, 3, 8);
                Assert.InRange(wide.Bottom - sharp.Bottom, 3, 8);
            }
        }
    }
}
