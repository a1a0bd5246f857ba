/*
 * Two choices that the format dialog stores as drop-down indices: nine screen anchors in rows from
 * top to bottom and left to right, and three outline corner shapes.
 */
namespace Cytavik.Effect
{
    /// <summary>
    /// 画面内の配置
    /// </summary>
    public enum PositionAlign
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
    }

    /// <summary>
    /// 縁の角の形
    /// </summary>
    public enum EdgeTypes
    {
        Miter,
        Rounded,
        Bevel,
    }
}
