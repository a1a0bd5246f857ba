using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Cytavik.Effect
{
	/// <summary>
	/// Turns text and font settings into a path and its measured size. MakePath uses GetTextExtent
	/// for the text box, which sets the bitmap size and the alignment maths.
	/// </summary>
	interface ITextRenderer
	{
		/// <summary>
		/// テキストの大きさを取得
		/// </summary>
		SizeF GetTextExtent(string Text);

		/// <summary>
		/// GraphicsPathにテキストを描き込んで返す
		/// </summary>
		GraphicsPath DrawText(string Text);

		/// <summary>
		/// フォントのソース
		/// </summary>
		byte FontCharSet { set; get; }
		/// <summary>
		/// フォント名
		/// </summary>
		string FontName { set; get; }
		/// <summary>
		/// フォントスタイル
		/// </summary>
		FontStyle FontStyle { set; get; }
		/// <summary>
		/// フォントサイズ
		/// </summary>
		float FontSize { set; get; }
		/// <summary>
		/// アラインメント
		/// </summary>
		StringAlignment Alignment { set; get; }
		/// <summary>
		/// 文字間スペース
		/// </summary>
		int LetterSpacing { set; get; }
		/// <summary>
		/// 行間スペース
		/// </summary>
		int LineHeight { set; get; }
	}
}
