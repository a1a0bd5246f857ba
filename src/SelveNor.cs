/*
 * Draws a text string as a vector path into a cached bitmap and composites that bitmap onto each
 * incoming frame. ProcessingImage reads the property array into an EffectPropertySet and asks
 * CheckDeadCache how much of the cache is stale. It then rebuilds the path with MakePath and/or
 * the bitmap with MakeBitmap before drawing. LastPropertySet, TextRect, MarginSize, CachedPath and
 * CachedBitmap persist between calls, and MakePath and MakeBitmap read them instead of taking
 * parameters. Blur is handed to a NormalBlur instance that Initialize creates, so Initialize must
 * run before any frame that uses blur.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using nicoAE.Plugin;
using nicoAE.Plugin.Interface;
using nicoAE.Plugin.Utils;
using nicoAE.Plugin.Controls;
using nicoAE.Plugin.Property;

using nicoAE.PresetEffects;

namespace Cytavik.Effect
{
	public class SelveNor : IEffect
	{
		/// <summary>
		/// Snapshot of one frame's property values; the field initialisers apply when the array has
		/// no entry with a matching name.
		/// </summary>
		class EffectPropertySet
		{
			public string Text = "";
			public TextFormatData TextFormat;
			public Color Color = Color.Black;
			public float Alpha = 100.0f;
			public PointF Offset = Point.Empty;
			public float Weight;
			public float Blur;
			public Color EdgeColor = Color.White;
			public float EdgeWeight;
		}
		/// <summary>
		/// Matches each property by PropertyName against the same names GetControls and
		/// GetDefaultProperty use. Names not listed are ignored, and a later duplicate name
		/// overwrites an earlier one. If a property's type differs from the cast for its name, the
		/// cast throws InvalidCastException.
		/// </summary>
		EffectPropertySet SetFromEffectProperty(IEffectProperty[] property)
		{
			var propertyData = new EffectPropertySet();
			for (int i = 0; i < property.Length; i++)
			{
				switch (property[i].PropertyName)
				{
					case "テキスト":
						propertyData.Text = ((StringProperty)property[i]).TypeSafeValue;
						break;
					case "書式":
						propertyData.TextFormat = ((TextFormatProperty)property[i]).TypeSafeValue;
						break;
					case "カラー":
						propertyData.Color = ((ColorProperty)property[i]).TypeSafeValue;
						break;
					case "透過度":
						propertyData.Alpha = ((SingleProperty)property[i]).TypeSafeValue;
						break;
					case "オフセット":
						propertyData.Offset = ((PointFProperty)property[i]).TypeSafeValue;
						break;
					case "太さ":
						propertyData.Weight = ((SingleProperty)property[i]).TypeSafeValue;
						break;
					case "ぼかし":
						propertyData.Blur = ((SingleProperty)property[i]).TypeSafeValue;
						break;
					case "縁カラー":
						propertyData.EdgeColor = ((ColorProperty)property[i]).TypeSafeValue;
						break;
					case "縁太さ":
						propertyData.EdgeWeight = ((SingleProperty)property[i]).TypeSafeValue;
						break;
				}
			}
			return propertyData;
		}
		
		#region 標準プロパティ

		public string PluginName
		{
			get { return "テキスト（GDI）"; }
		}

		public string Category
		{
			get { return "テキスト"; }
		}

		public MediaType CorrespondingType
		{
			get { return MediaType.Image | MediaType.Unknown; }
		}

		public bool PresetProperty
		{
			get { return false; }
		}

		/// <summary>
		/// Each control's name must match a case in SetFromEffectProperty, or its edits are never
		/// read.
		/// </summary>
		public IPropertyEditControl[] GetControls()
		{
			return new IPropertyEditControl[]
			{
                new StringEditControl("テキスト"),
                new TextFormatControl("書式"),
                new SizeFOrPointFEditControl("オフセット", SoPEditType.Point),
                new ColorEditControl("カラー"),
                new SingleEditControl("透過度"),
                new SingleEditControl("太さ"),
                new SingleEditControl("ぼかし"),
                new ColorEditControl("縁カラー"),
                new SingleEditControl("縁太さ"),
			};
		}

		public IEffectProperty[] GetDefaultProperty()
		{
			return new IEffectProperty[]
			{
				new StringProperty ("テキスト" ,"新規テキスト"),
				new TextFormatProperty ("書式", null),
				new PointFProperty ("オフセット", PointF.Empty , 1000.0f , -1000.0f , 1000.0f , -1000.0f),
                new ColorProperty("カラー" , Color.Black),
                new SingleProperty("透過度" , 100.0f , 100.0f , 0.0f),
                new SingleProperty("太さ" , 0.0f , 1000.0f , 0.0f),
                new SingleProperty("ぼかし" , 0.0f , 200.0f , 0.0f),
                new ColorProperty("縁カラー" , Color.White),
                new SingleProperty("縁太さ" , 0.0f , 1000.0f , 0.0f),

            };
		}

		public KeyFrame[] GetPresetProperty(int index, string propertyName)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// gb_weight is the element of gb_props named 範囲; AlphaBlur overwrites its value before
		/// each blur call, so the same array is reused for every frame.
		/// </summary>
		NormalBlur gb;
		IEffectProperty[] gb_props;
		SingleProperty gb_weight;
		/// <summary>
		/// If no default property is named 範囲, gb_weight stays null.
		/// </summary>
		public void Initialize(IHost host, MediaInfo info)
		{
			gb = new NormalBlur();
			gb.Initialize(host, info);
			gb_props = gb.GetDefaultProperty();
			for (int i = 0; i < gb_props.Length; i++)
			{
				switch (gb_props[i].PropertyName)
				{
					case "範囲":
						gb_weight = (SingleProperty)gb_props[i];
						break;
				}
			}
		}

		public byte[] ProcessingAudio(byte[] audio, IEffectProperty[] property)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Padding, in output pixels, added on each side of CachedBitmap for strokes and blur;
		/// ProcessingImage subtracts it so the glyphs themselves land at the aligned position.
		/// </summary>
		float MarginSize;
		public Bitmap ProcessingImage(Bitmap image, IEffectProperty[] property)
		{
			EffectPropertySet propSet = SetFromEffectProperty(property);
			// LastPropertySet is replaced before MakePath and MakeBitmap because both read it. A
			// result of 2 also rebuilds the bitmap, since 2 >= 1, and it must, because MakePath
			// disposes CachedBitmap.
			int CheckCache = CheckDeadCache(propSet);
			LastPropertySet = propSet;
			if (CheckCache == 2) MakePath();
			if (CheckCache >= 1) MakeBitmap();

			using (Bitmap CachedBitmapCopy = (Bitmap)CachedBitmap.Clone())
			{
				using (Graphics gr = Graphics.FromImage(image))
				{
					gr.SmoothingMode = SmoothingMode.HighQuality;
					gr.InterpolationMode = InterpolationMode.High;
					gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
					gr.CompositingQuality = CompositingQuality.HighQuality;

					float x = 0.0f;
					float y = 0.0f;
					// Horizontal placement from the nine-way alignment; e.g. a 640-wide frame with
					// 200-wide text centred gives x = (640 - 200) * 0.5 = 220. Values outside the
					// enum leave x at 0.
					switch (LastPropertySet.TextFormat.PositionAlignment)
					{
						case (int)PositionAlign.TopLeft:
						case (int)PositionAlign.MiddleLeft:
						case (int)PositionAlign.BottomLeft:
							x = 0.0f;
							break;
						case (int)PositionAlign.TopCenter:
						case (int)PositionAlign.MiddleCenter:
						case (int)PositionAlign.BottomCenter:
							x = (image.Width - TextRect.Width) * 0.5f;
							break;
						case (int)PositionAlign.TopRight:
						case (int)PositionAlign.MiddleRight:
						case (int)PositionAlign.BottomRight:
							x = image.Width - TextRect.Width;
							break;
					}
					// Vertical placement follows the same pattern using TextRect.Height.
					switch (LastPropertySet.TextFormat.PositionAlignment)
					{
						case (int)PositionAlign.TopLeft:
						case (int)PositionAlign.TopCenter:
						case (int)PositionAlign.TopRight:
							y = 0.0f;
							break;
						case (int)PositionAlign.MiddleLeft:
						case (int)PositionAlign.MiddleCenter:
						case (int)PositionAlign.MiddleRight:
							y = (image.Height - TextRect.Height) * 0.5f;
							break;
						case (int)PositionAlign.BottomLeft:
						case (int)PositionAlign.BottomCenter:
						case (int)PositionAlign.BottomRight:
							y = image.Height - TextRect.Height;
							break;
					}

					using (var ImageAttr = new ImageAttributes())
					{
						// A new ColorMatrix is the identity, so setting only Matrix33 scales alpha
						// alone: Alpha 50 gives 0.5 opacity.
						ColorMatrix cm = new ColorMatrix();
						cm.Matrix33 = LastPropertySet.Alpha / 100.0f;
						ImageAttr.SetColorMatrix(cm);
						// Only the integer part of the offset moves the bitmap here; MakeBitmap
						// draws the fractional part into the bitmap. E.g. Offset.X 12.75,
						// MarginSize 8 and x 220 give 12 - 8 + 220 = 224.
						gr.DrawImage(CachedBitmapCopy,
							new Rectangle((int)(Math.Truncate(LastPropertySet.Offset.X) - MarginSize + x), (int)(Math.Truncate(LastPropertySet.Offset.Y) - MarginSize + y), CachedBitmapCopy.Width, CachedBitmapCopy.Height),
							0, 0, CachedBitmapCopy.Width, CachedBitmapCopy.Height, GraphicsUnit.Pixel, ImageAttr);
					}
				}
			}
			return image;
		}

		public void Dispose()
		{
			// Each field is set to null after disposal, so a repeated call skips what is already
			// released.
			if (gb != null)
			{
				gb_weight = null;
				gb_props = null;
				gb.Dispose();
				gb = null;
			}
			if (CachedBitmap != null) { CachedBitmap.Dispose(); CachedBitmap = null; }
			if (CachedPath != null) { CachedPath.Dispose(); CachedPath = null; }
		}

		#endregion

		/// <summary>
		/// Measured text size from GetTextExtent, set by MakePath; MakeBitmap sizes the bitmap from
		/// it and ProcessingImage aligns by it.
		/// </summary>
		SizeF TextRect = SizeF.Empty;
		EffectPropertySet LastPropertySet;
		GraphicsPath CachedPath;
		Bitmap CachedBitmap;

		/// <summary>
		/// Runs the helper blur with the given radius. gb and gb_weight are set only by Initialize.
		/// </summary>
		Bitmap AlphaBlur(Bitmap bmp, float Weight)
		{
			gb_weight.TypeSafeValue = Weight;
			return gb.ProcessingImage(bmp, gb_props);
		}
		/// <summary>
		/// Measures the text into TextRect and replaces CachedPath. CachedBitmap is disposed
		/// because it no longer matches the path; ProcessingImage then always calls MakeBitmap.
		/// </summary>
		void MakePath()
		{
			ITextRenderer TextRender = new GDIPathRenderer();
			TextRender.FontName = LastPropertySet.TextFormat.FontName;
			TextRender.FontSize = LastPropertySet.TextFormat.FontSize;
			TextRender.FontStyle = LastPropertySet.TextFormat.FontStyle;
			TextRender.FontCharSet = LastPropertySet.TextFormat.FontCharSet;
			TextRender.Alignment = LastPropertySet.TextFormat.TextAlignment;
			TextRender.LetterSpacing = LastPropertySet.TextFormat.LetterSpacing;
			TextRender.LineHeight = LastPropertySet.TextFormat.LineHeight;
			TextRect = TextRender.GetTextExtent(LastPropertySet.Text);
			if (CachedPath != null) { CachedPath.Dispose(); CachedPath = null; }
			CachedPath = TextRender.DrawText(LastPropertySet.Text);
			if (CachedBitmap != null) { CachedBitmap.Dispose(); CachedBitmap = null; }
		}
		void MakeBitmap()
		{
			if (CachedPath == null) MakePath();
			if (CachedBitmap != null) { CachedBitmap.Dispose(); CachedBitmap = null; }
			// An empty path, e.g. from empty text, yields a 1x1 transparent bitmap and skips
			// margin, strokes and blur.
			if (CachedPath.PointCount == 0) { CachedBitmap = new Bitmap(1, 1, PixelFormat.Format32bppArgb); return; }
			// OverSampling n draws at n + 1 times the size into ovBitmap, then shrinks the result
			// into CachedBitmap.
			if (LastPropertySet.TextFormat.OverSampling > 0)
			{
				float oversample = LastPropertySet.TextFormat.OverSampling + 1;
				// Half of the widest stroke reaches outside the glyph outline, and blur spreads
				// further still. Both terms are rounded up to multiples of oversample. E.g.
				// OverSampling 1 (oversample 2), Weight 3, EdgeWeight 2, Blur 5: ceil(2.5 / 2) * 2
				// = 4, plus ceil(5 / 2) * 2 = 6, so margin = 10.
				float margin = MarginSize = (float)(Math.Ceiling((LastPropertySet.Weight + LastPropertySet.EdgeWeight) * 0.5f / oversample) * oversample
					+ Math.Ceiling(LastPropertySet.Blur / oversample) * oversample);
				// E.g. TextRect 200x50 with margin 10 gives 220x70 here and 440x140 for ovBitmap.
				CachedBitmap = new Bitmap((int)(TextRect.Width + margin * 2), (int)(TextRect.Height + margin * 2));
				using (Bitmap ovBitmap = new Bitmap((int)(CachedBitmap.Width * oversample), (int)(CachedBitmap.Height * oversample)))
				{
					using (Graphics gr2 = Graphics.FromImage(ovBitmap))
					{
						gr2.SmoothingMode = SmoothingMode.HighQuality;
						gr2.InterpolationMode = InterpolationMode.High;
						gr2.PixelOffsetMode = PixelOffsetMode.HighQuality;
						gr2.CompositingQuality = CompositingQuality.HighQuality;
						// The edge pen is wider than the main pen by EdgeWeight and is drawn
						// first, so only EdgeWeight / 2 of it shows beyond the main stroke on each
						// side.
						using (var Brush = new SolidBrush(LastPropertySet.Color))
						using (var Pen = new Pen(Brush, oversample * LastPropertySet.Weight))
						using (var EdgeBrush = new SolidBrush(LastPropertySet.EdgeColor))
						using (var EdgePen = new Pen(EdgeBrush, oversample * (LastPropertySet.Weight + LastPropertySet.EdgeWeight)))
						{
							// Only Bevel and the Rounded case change the join; Miter and unknown
							// values keep the pen default.
							switch (LastPropertySet.TextFormat.EdgeType)
							{
								case (int)EdgeTypes.Rounded:
									Pen.LineJoin = LineJoin.Round;
									EdgePen.LineJoin = LineJoin.Round;
									break;
								case (int)EdgeTypes.Bevel:
									Pen.LineJoin = LineJoin.Bevel;
									EdgePen.LineJoin = LineJoin.Bevel;
									break;
								default:
								case (int)EdgeTypes.Miter:
									break;
							}
							// Moves the path origin inside the margin, scaled to ovBitmap pixels.
							gr2.TranslateTransform(margin * oversample, margin * oversample);
							if (LastPropertySet.Blur > 0.0f)
							{
								// With blur, shifts by half an output pixel, which is oversample *
								// 0.5 ovBitmap pixels.
								gr2.TranslateTransform(oversample * 0.5f, oversample * 0.5f);
							}
							using (var mr = new Matrix())
							{
								mr.Scale(oversample, oversample);
								// CachedPath is scaled in place. The inverted matrix afterwards
								// restores it to output units, so a later MakeBitmap with another
								// OverSampling starts from the unscaled path.
								CachedPath.Transform(mr);
								// The fractional offset is scaled too; e.g. 0.75 at oversample 2
								// becomes 1.5 ovBitmap pixels.
								gr2.TranslateTransform(
									(float)(LastPropertySet.Offset.X - Math.Truncate(LastPropertySet.Offset.X)) * oversample,
									(float)(LastPropertySet.Offset.Y - Math.Truncate(LastPropertySet.Offset.Y)) * oversample);
								// Edge first, then stroke, then fill, so each layer covers the
								// inner part of the one before.
								if (LastPropertySet.EdgeWeight > 0) gr2.DrawPath(EdgePen, CachedPath);
								if (LastPropertySet.Weight > 0) gr2.DrawPath(Pen, CachedPath);
								gr2.FillPath(Brush, CachedPath);
								mr.Invert();
								CachedPath.Transform(mr);
							}
							using (var gr = Graphics.FromImage(CachedBitmap))
							{
								gr.SmoothingMode = SmoothingMode.HighQuality;
								gr.InterpolationMode = InterpolationMode.High;
								gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
								gr.CompositingQuality = CompositingQuality.HighQuality;
								using (var mr = new Matrix())
								{
									// The inverted scale draws ovBitmap at 1 / oversample size,
									// e.g. 440x140 into 220x70, with high-quality interpolation
									// averaging the extra samples.
									mr.Scale(oversample, oversample);
									mr.Invert();
									gr.Transform = mr;
									gr.DrawImage(ovBitmap, PointF.Empty);
								}
							}
						}
					}
				}
			}
			else
			{
				// Same margin without the multiples: Weight 3, EdgeWeight 2, Blur 5 gives
				// ceil(2.5) + ceil(5) = 3 + 5 = 8.
				float margin = MarginSize = (float)(Math.Ceiling((LastPropertySet.Weight + LastPropertySet.EdgeWeight) * 0.5f) + Math.Ceiling(LastPropertySet.Blur));
				CachedBitmap = new Bitmap((int)(TextRect.Width + margin * 2), (int)(TextRect.Height + margin * 2));
				using (Graphics gr = Graphics.FromImage(CachedBitmap))
				{
					gr.SmoothingMode = SmoothingMode.HighQuality;
					gr.InterpolationMode = InterpolationMode.High;
					gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
					gr.CompositingQuality = CompositingQuality.HighQuality;
					using (var Brush = new SolidBrush(LastPropertySet.Color))
					using (var Pen = new Pen(Brush, LastPropertySet.Weight))
					using (var EdgeBrush = new SolidBrush(LastPropertySet.EdgeColor))
					using (var EdgePen = new Pen(EdgeBrush, LastPropertySet.Weight + LastPropertySet.EdgeWeight))
					{
						switch (LastPropertySet.TextFormat.EdgeType)
						{
							case (int)EdgeTypes.Rounded:
								Pen.LineJoin = LineJoin.Round;
								EdgePen.LineJoin = LineJoin.Round;
								break;
							case (int)EdgeTypes.Bevel:
								Pen.LineJoin = LineJoin.Bevel;
								EdgePen.LineJoin = LineJoin.Bevel;
								break;
							default:
							case (int)EdgeTypes.Miter:
								break;
						}
						// The fractional offset is applied directly in output pixels, e.g. 0.75
						// for Offset.X 12.75.
						gr.TranslateTransform(margin + (float)(LastPropertySet.Offset.X - Math.Truncate(LastPropertySet.Offset.X)),
							margin + (float)(LastPropertySet.Offset.Y - Math.Truncate(LastPropertySet.Offset.Y)));
						if (LastPropertySet.Blur > 0.0f)
						{
							gr.TranslateTransform(0.5f, 0.5f);
						}
						if (LastPropertySet.EdgeWeight > 0) gr.DrawPath(EdgePen, CachedPath);
						if (LastPropertySet.Weight > 0) gr.DrawPath(Pen, CachedPath);
						gr.FillPath(Brush, CachedPath);
					}
				}
			}
			if (LastPropertySet.Blur > 0.0f)
			{
				// The blur receives a clone; the original is disposed when the using block ends,
				// and CachedBitmap becomes whatever the helper returns.
				using (Bitmap Unblurred = CachedBitmap) CachedBitmap = AlphaBlur((Bitmap)Unblurred.Clone(), LastPropertySet.Blur);
			}
		}
		/// <summary>
		/// Text and font fields change the glyph outlines and layout, so they force a new path.
		/// Colours, widths, blur, join type and oversampling change only the pixels. Position
		/// alignment and alpha are applied in ProcessingImage at draw time, so a change to them
		/// alone reuses the cache. The first call returns 2 because nothing is cached yet.
		/// </summary>
		int CheckDeadCache(EffectPropertySet NewPropertySet)
		{
			//0 = いずれも更新の必要なし
			//1 = プロパティだけ更新
			//2 = 描画する文字だけ更新
			if (LastPropertySet == null) return 2;
			if (LastPropertySet.Text != NewPropertySet.Text) return 2;
			if (LastPropertySet.TextFormat.FontName != NewPropertySet.TextFormat.FontName) return 2;
			if (LastPropertySet.TextFormat.FontSize != NewPropertySet.TextFormat.FontSize) return 2;
			if (LastPropertySet.TextFormat.FontStyle != NewPropertySet.TextFormat.FontStyle) return 2;
			if (LastPropertySet.TextFormat.FontCharSet != NewPropertySet.TextFormat.FontCharSet) return 2;
			if (LastPropertySet.TextFormat.TextAlignment != NewPropertySet.TextFormat.TextAlignment) return 2;
			if (LastPropertySet.TextFormat.LetterSpacing != NewPropertySet.TextFormat.LetterSpacing) return 2;
			if (LastPropertySet.TextFormat.LineHeight != NewPropertySet.TextFormat.LineHeight) return 2;

			if (LastPropertySet.Color != NewPropertySet.Color) return 1;
			if (LastPropertySet.EdgeColor != NewPropertySet.EdgeColor) return 1;
			if (LastPropertySet.EdgeWeight != NewPropertySet.EdgeWeight) return 1;
			if (LastPropertySet.Weight != NewPropertySet.Weight) return 1;
			if (LastPropertySet.Blur != NewPropertySet.Blur) return 1;
			if (LastPropertySet.TextFormat.EdgeType != NewPropertySet.TextFormat.EdgeType) return 1;
			if (LastPropertySet.TextFormat.OverSampling != NewPropertySet.TextFormat.OverSampling) return 1;
			// Offset needs a new bitmap because MakeBitmap draws its fractional part into the
			// pixels.
			if (LastPropertySet.Offset != NewPropertySet.Offset) return 1;
			if (LastPropertySet.TextFormat.PositionAlignment != NewPropertySet.TextFormat.PositionAlignment) return 0;

			if (LastPropertySet.Alpha != NewPropertySet.Alpha) return 0;
			return 0;
		}
	}
}
