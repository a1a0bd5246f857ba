// Stand-in for the host's plug-in SDK: helpers for effects and rows.
namespace nicoAE.Plugin.Utils
{
    public static class PluginUtils
    {
        /// <summary>
        /// The value on the straight line from (frameA, valueA) to (frameB, valueB) at frame,
        /// rounded to an integer.
        /// </summary>
        public static int CalcParameter(int frameA, int valueA, int frameB, int valueB, int frame)
        {
            return (int)System.Math.Round(valueA + (double)(valueB - valueA) * (frame - frameA) / (frameB - frameA));
        }
    }
}
