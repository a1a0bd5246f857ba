/*
 * Converts multi-line text into a vector GraphicsPath by drawing it into a GDI path on a memory
 * device context, and measures the same text without drawing it. Both public methods select a font
 * from SetFont at SuperSampling scale, measure each line in device units, and multiply by FontSize
 * / SuperSampling to get output units. DrawText then traces each line with
 * BeginPath/TextOut/EndPath, turns it into a GraphicsPath in MakePath, and stacks the lines with a
 * shared Matrix by alignment. SetFont must run before any measuring or TextOut, and its old font
 * must be reselected before the created font is deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.IO;

namespace Cytavik.Effect
{
    public class GDIPathRenderer : ITextRenderer
    {
        /// <summary>
        /// Mirrors the Win32 TEXTMETRIC layout. As a class it is passed by reference, so
        /// GetTextMetrics fills this instance. SetFont reads only tmAveCharWidth.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto, Pack=4)]
        class TEXTMETRIC
        {
            public int tmHeight;
            public int tmAscent;
            public int tmDescent;
            public int tmInternalLeading;
            public int tmExternalLeading;
            public int tmAveCharWidth;
            public int tmMaxCharWidth;
            public int tmWeight;
            public int tmOverhang;
            public int tmDigitizedAspectX;
            public int tmDigitizedAspectY;
            public char tmFirstChar;
            public char tmLastChar;
            public char tmDefaultChar;
            public char tmBreakChar;
            public byte tmItalic;
            public byte tmUnderlined;
            public byte tmStruckOut;
            public byte tmPitchAndFamily;
            public byte tmCharSet;
        }

        /// <summary>
        /// Mirrors the Win32 LOGFONT layout. Font.ToLogFont fills it, and SetFont then overrides
        /// the weight, face name and character set before creating the GDI font.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto, Pack=4)]
        class LOGFONT {
            public const int LF_FACESIZE = 32;
            public const int DEFAULT_QUALITY = 0;
            public const int DRAFT_QUALITY = 1;
            public const int PROOF_QUALITY = 2;
            public const int NONANTIALIASED_QUALITY = 3;
            public const int ANTIALIASED_QUALITY = 4;

            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=LF_FACESIZE)]
            public string lfFaceName;
        }

        [DllImport("gdi32.dll", SetLastError=true)]
        static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        static extern bool DeleteDC(IntPtr hdc);
        [DllImport("Gdi32.dll")]
        static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("Gdi32.dll", SetLastError=true)]
        static extern bool DeleteObject(IntPtr hdc);
        [DllImport("gdi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        static extern IntPtr CreateFontIndirect([In, MarshalAs(UnmanagedType.LPStruct)] LOGFONT lplf);
        [DllImport("gdi32.dll", SetLastError=true)]
        static extern bool BeginPath(IntPtr hdc);
        [DllImport("gdi32.dll", SetLastError=true)]
        static extern bool EndPath(IntPtr hdc);
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern int GetPath(IntPtr hdc, [Out] Point[] lpPoints, [Out] byte[] lpTypes, int nSize);
        [DllImport("gdi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        static extern bool TextOut(IntPtr hdc, int nXStart, int nYStart, string lpString, int cbString);
        [DllImport("gdi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        static extern bool GetTextExtentPoint32(IntPtr hdc, string lpString, int cbString, out Size lpSize);
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern int SetBkMode(IntPtr hdc, int iBkMode);
        [DllImport("Gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetTextMetrics(IntPtr hdc, [Out, MarshalAs(UnmanagedType.LPStruct)] TEXTMETRIC lptm);
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetCharABCWidths(IntPtr hdc, uint uFirstChar, uint uLastChar, out ABC lpabc);
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern int SetTextCharacterExtra(IntPtr hdc, int nCharExtra);

        /// <summary>
        /// Per-glyph widths from GetCharABCWidths. C is the space after the glyph's black box, and
        /// it is negative when the glyph overhangs its advance.
        /// </summary>
        struct ABC
        {
            public int abcA;
            public uint abcB;
            public int abcC;

            public override string ToString()
            {
                return string.Format("A={0}, B={1}, C={2}", abcA, abcB, abcC);
            }
        }

        const int TRANSPARENT = 1;
        const int OPAQUE = 2;

        /// <summary>
        /// Point-type flags returned by GetPath. MakePath translates them into GDI+ PathPointType
        /// values.
        /// </summary>
        const int PT_CLOSEFIGURE = 0x1;
        const int PT_LINETO = 0x2;
        const int PT_BEZIERTO = 0x4;
        const int PT_MOVETO = 0x6;

        /// <summary>
        /// Settings read by SetFont and both public methods. LetterSpacing and LineHeight are
        /// percentages, and a Weight of 0 keeps the style's weight. Alignment defaults to Near, the
        /// enum's zero value.
        /// </summary>
        string m_FontName;
        FontStyle m_FontStyle;
        float m_FontSize;
        byte m_FontCharSet;
        StringAlignment m_Alignment;
        int m_LetterSpacing;
        int m_LineHeight;
        int m_Weight;
        // もはや外部から設定できない定数
        internal const float SuperSampling = 512.0f;

        /// <summary>
        /// Sets a 12-unit sans-serif regular font. Character set 1 is the GDI DEFAULT_CHARSET
        /// value.
        /// </summary>
        public GDIPathRenderer()
        {
            m_FontName = FontFamily.GenericSansSerif.Name;
            m_FontStyle = FontStyle.Regular;
            m_FontSize = 12.0f;
            m_FontCharSet = 1;
        }

        /// <summary>
        /// Returns the size DrawText's path would span. It uses the same per-line measuring, but it
        /// sums heights instead of building geometry. For a single 1024-unit-wide line at FontSize
        /// 12, the width is 1024 × 12/512 = 24.
        /// </summary>
        public SizeF GetTextExtent(string Text)
        {
            IntPtr hdcMem = CreateCompatibleDC(IntPtr.Zero);
            try
            {
                System.Drawing.SizeF FontSize;
                IntPtr hFont;
                IntPtr hOldFont = SetFont(hdcMem, out hFont, out FontSize);
                try
                {
                    // FontSize.Height is already in output units, so lineHeight is too. For
                    // example, LineHeight 50 and a height of 12 give 6 extra units between lines.
                    float lineHeight = m_LineHeight * FontSize.Height / 100;
                    // The extra spacing is in supersampled device units and is applied after every
                    // character by GDI. For example, LetterSpacing 10 and an average width of 200
                    // give 20.
                    SetTextCharacterExtra(hdcMem, (int)(m_LetterSpacing * FontSize.Width / 100));
                    float FontRatio = m_FontSize / SuperSampling;

                    // 描画をシミュレーション
                    SizeF Size = SizeF.Empty;
                    using (StringReader str = new StringReader(Text))
                    {
                        string line;
                        while ((line = str.ReadLine()) != null)
                        {
                            if (line != "")
                            {
                                Size sz;
                                GetTextExtentPoint32(hdcMem, line, line.Length, out sz);
                                SizeF szf = new SizeF(sz.Width, sz.Height);
                                ABC LastChar;
                                // GetTextExtentPoint32 returns advance widths, which exclude the
                                // last glyph's overhang. Subtracting a C of 0 or less adds that
                                // overhang, so C = -30 turns a width of 1000 into 1030.
                                GetCharABCWidths(hdcMem, line[line.Length - 1], line[line.Length - 1], out LastChar);
                                if (LastChar.abcC <= 0)
                                {
                                    szf.Width -= LastChar.abcC;
                                }
                                // This converts supersampled device units to output units, the
                                // same factor MakePath applies to path points.
                                szf.Width *= FontRatio;
                                szf.Height *= FontRatio;

                                if (szf.Width > Size.Width)
                                {
                                    Size.Width = szf.Width;
                                }

                                Size.Height += szf.Height + lineHeight;
                            }
                            else
                            {
                                // An empty line would make line.Length - 1 index -1, so it is
                                // counted with the font height instead of being measured.
                                Size.Height += FontSize.Height + lineHeight;
                            }
                        }
                    }
                    // This removes the extra character spacing added after the last character of
                    // the widest line. It is scaled by FontRatio because that spacing was counted
                    // in device units.
                    Size.Width -= m_LetterSpacing * FontSize.Width / 100 * FontRatio;
                    // lineHeight was added after every line, including the last. Empty text leaves
                    // this value negative.
                    Size.Height -= lineHeight;

                    return Size;
                }
                finally
                {
                    SelectObject(hdcMem, hOldFont);
                    DeleteObject(hFont);
                }
            }
            finally
            {
                DeleteDC(hdcMem);
            }
        }

        /// <summary>
        /// Builds the outline of Text as one winding-filled path. Its origin is the top-left of the
        /// first line, and its coordinates are in output units. The caller owns and disposes the
        /// returned path. The first pass measures every line so the widest one is known before any
        /// line is placed.
        /// </summary>
        public GraphicsPath DrawText(string Text)
        {
            IntPtr hdcMem = CreateCompatibleDC(IntPtr.Zero);
            try
            {
                System.Drawing.SizeF FontSize;
                IntPtr hFont;
                IntPtr hOldFont = SetFont(hdcMem, out hFont, out FontSize);
                try
                {
                    // 文字間、行間スペースを計算
                    float lineHeight = m_LineHeight * FontSize.Height / 100;
                    SetTextCharacterExtra(hdcMem, (int)(m_LetterSpacing * FontSize.Width / 100));
                    float FontRatio = m_FontSize / SuperSampling;

                    // 文字のサイズを先に計算しておく（後で配置に使う為）
                    float MaxLineWidth = 0;
                    // This list has one entry per line, empty lines included. The second pass
                    // indexes it with the same ReadLine order, which keeps the sizes and lines
                    // matched.
                    List<SizeF> TextSize = new List<SizeF>();
                    using (StringReader str = new StringReader(Text))
                    {
                        string line;
                        while ((line = str.ReadLine()) != null)
                        {
                            if (line != "")
                            {
                                // 文字サイズを取得、幅は先頭文字が衝突しないように右の空白を削っておく
                                Size sz;
                                GetTextExtentPoint32(hdcMem, line, line.Length, out sz);
                                SizeF szf = new SizeF(sz.Width, sz.Height);
                                ABC LastChar;
                                GetCharABCWidths(hdcMem, line[line.Length - 1], line[line.Length - 1], out LastChar);
                                if (LastChar.abcC <= 0)
                                {
                                    szf.Width -= LastChar.abcC;
                                }
                                szf.Width *= FontRatio;
                                szf.Height *= FontRatio;

                                TextSize.Add(szf);

                                if (szf.Width > MaxLineWidth)
                                {
                                    MaxLineWidth = szf.Width;
                                }
                            }
                            else
                            {
                                // 空白の行はそのままスキップ
                                TextSize.Add(new SizeF(0, FontSize.Height));
                            }
                        }
                    }

                    // This is set once before tracing and applies to every TextOut on this device
                    // context.
                    SetBkMode(hdcMem, TRANSPARENT);

                    using (StringReader str = new StringReader(Text))
                    {
                        // These are the lines stacked so far. Winding fill keeps overlapping glyph
                        // contours filled.
                        GraphicsPath g = new GraphicsPath(FillMode.Winding);
                        // The matrix carries the vertical offset for the next line. Each line adds
                        // its height plus lineHeight, and each horizontal shift is undone after
                        // use.
                        using (Matrix mat = new Matrix())
                        {
                            for (int i = 0; i < TextSize.Count; i++)
                            {
                                string line = str.ReadLine();
                                // The glyph outlines drawn between BeginPath and EndPath become
                                // the DC path that MakePath reads. Every line is drawn at 0,0 and
                                // placed afterwards by the matrix.
                                BeginPath(hdcMem);
                                try
                                {
                                    TextOut(hdcMem, 0, 0, line, line.Length);
                                }
                                finally
                                {
                                    EndPath(hdcMem);
                                }

                                // MakePath returns null for a line with no outline, such as an
                                // empty or all-space line.
                                using (GraphicsPath gp = MakePath(hdcMem))
                                {
                                    if (gp != null)
                                    {
                                        switch (m_Alignment)
                                        {
                                            case StringAlignment.Near:    // 左揃え
                                                gp.Transform(mat);
                                                mat.Translate(0, TextSize[i].Height + lineHeight, MatrixOrder.Append);
                                                break;
                                            case StringAlignment.Center:    // 中央揃え
                                                // This centres the line inside the widest line's
                                                // width. For MaxLineWidth 40 and a width of 30, it
                                                // shifts right by 5, and the next Translate undoes
                                                // the 5 while moving down.
                                                mat.Translate((MaxLineWidth - TextSize[i].Width) * 0.5f, 0, MatrixOrder.Append);
                                                gp.Transform(mat);
                                                mat.Translate(-(MaxLineWidth - TextSize[i].Width) * 0.5f, TextSize[i].Height + lineHeight, MatrixOrder.Append);
                                                break;
                                            case StringAlignment.Far:       // 右揃え
                                                // This right-aligns the line by shifting it by the
                                                // full gap to the widest line. The next Translate
                                                // undoes that shift while advancing downward.
                                                mat.Translate(+MaxLineWidth - TextSize[i].Width, 0, MatrixOrder.Append);
                                                gp.Transform(mat);
                                                mat.Translate(-(MaxLineWidth - TextSize[i].Width), TextSize[i].Height + lineHeight, MatrixOrder.Append);
                                                break;
                                        }
                                        g.AddPath(gp, false);
                                    }
                                    else
                                    {
                                        // 空白はスキップ
                                        mat.Translate(0, TextSize[i].Height + lineHeight, MatrixOrder.Append);
                                    }
                                }
                            }
                            return g;
                        }
                    }
                }
                finally
                {
                    // The old font is reselected first, because the created font is still selected
                    // into the DC until then.
                    SelectObject(hdcMem, hOldFont);
                    DeleteObject(hFont);
                }
            }
            finally
            {
                DeleteDC(hdcMem);
            }

        }

        public byte FontCharSet
        {
            get { return m_FontCharSet; }
            set { m_FontCharSet = value; }
        }

        public string FontName
        {
            get { return m_FontName; }
            set { m_FontName = value; }
        }

        public System.Drawing.FontStyle FontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public float FontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public System.Drawing.StringAlignment Alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        /// <summary>
        /// This is a percentage of the font's average character width.
        /// </summary>
        public int LetterSpacing
        {
            get { return m_LetterSpacing; }
            set { m_LetterSpacing = value; }
        }

        /// <summary>
        /// This is extra space between lines, as a percentage of the font height.
        /// </summary>
        public int LineHeight
        {
            get { return m_LineHeight; }
            set { m_LineHeight = value; }
        }

        /// <summary>
        /// A value of 0 keeps the weight implied by FontStyle.
        /// </summary>
        public int Weight
        {
            get { return m_Weight; }
            set { m_Weight = value; }
        }

        /// <summary>
        /// Creates a GDI font at SuperSampling height, selects it into hdc, and returns the
        /// previously selected font so the caller can restore it. The caller must delete Font after
        /// restoring. FontAvgSize combines two units: the width is the average character width in
        /// device units, and the height is in output units.
        /// </summary>
        IntPtr SetFont(IntPtr hdc, out IntPtr Font, out SizeF FontAvgSize)
        {
            // フォント作成、大きさは超解像
            LOGFONT LogFont = new LOGFONT();
            // This Font only supplies style, weight and height fields for the LOGFONT. The family
            // is replaced by m_FontName just below, and a Weight that was set replaces the weight.
            using (Font f = new Font(FontFamily.GenericSansSerif, SuperSampling, m_FontStyle))
            {
                f.ToLogFont(LogFont);
            }
            // Any nonzero Weight replaces the bold or regular weight that ToLogFont took from
            // m_FontStyle.
            if (m_Weight != 0) LogFont.lfWeight = m_Weight;
            LogFont.lfFaceName = m_FontName;	// System.Drawing.Text.PrivateFontCollection経由のフォントが上書きされてしまう
            LogFont.lfCharSet = m_FontCharSet;
            // The returned handle is the font the caller must delete with DeleteObject after
            // reselecting hOldFont.
            Font = CreateFontIndirect(LogFont);
            IntPtr hOldFont = SelectObject(hdc, Font);

            // 実際に作られたフォントのサイズを取得する
            TEXTMETRIC tm = new TEXTMETRIC();
            // Only tmAveCharWidth is taken from the created font. The height comes from the
            // requested lfHeight, negated and scaled by FontSize / SuperSampling.
            GetTextMetrics(hdc, tm);
            // 英語版Windowsだとダメかもしらんね
            FontAvgSize = new SizeF(tm.tmAveCharWidth, -LogFont.lfHeight * m_FontSize / SuperSampling);

            return hOldFont;
        }

        /// <summary>
        /// Reads the path left by EndPath on hdc and converts it to a GraphicsPath. Point
        /// coordinates are scaled from supersampled device units to output units.
        /// </summary>
        GraphicsPath MakePath(IntPtr hdc)
        {
            // Passing a size of 0 asks GetPath for the point count without copying any points.
            int size = GetPath(hdc, null, null, 0);
            if (size == 0)
            {
                // 空白文字での例外を回避
                return null;
            }
            // The GDI type bytes are rewritten in place as GDI+ PathPointType values, and then
            // passed straight to the GraphicsPath constructor.
            byte[] bytes = new byte[size];
            PointF[] path = new PointF[size];
            Point[] points = new Point[size];
            GetPath(hdc, points, bytes, size);

            float FontRatio = m_FontSize / SuperSampling;

            for (int i = 0; i < size; i++)
            {
                // The GDI close flag becomes the GDI+ CloseSubpath flag, and the point kind is
                // OR-ed in below.
                PathPointType type = ((bytes[i] & PT_CLOSEFIGURE) != 0 ? PathPointType.CloseSubpath : 0);
                // PT_CLOSEFIGURE is the close flag, handled above. Masking it off leaves the move,
                // line or Bezier kind, and each maps to the matching GDI+ point type. A move maps to
                // a start point (0), with CloseSubpath carried over when the close bit was set.
                switch (bytes[i] & ~PT_CLOSEFIGURE)
                {
                    case PT_BEZIERTO: bytes[i] = (byte)(type | PathPointType.Bezier3); break;
                    case PT_LINETO: bytes[i] = (byte)(type | PathPointType.Line); break;
                    case PT_MOVETO: bytes[i] = (byte)type; break;
                }
                // With FontSize 12, a device coordinate of 512 becomes 12.
                path[i].X = points[i].X * FontRatio;
                path[i].Y = points[i].Y * FontRatio;
            }

            return new GraphicsPath(path, bytes, FillMode.Winding);
        }
    }
}
