// Stand-in for the host's preset blur effect: blurs a bitmap over the radius in its "範囲"
// property with a box blur run three times, weighing the colour by alpha.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using nicoAE.Plugin;
using nicoAE.Plugin.Interface;
using nicoAE.Plugin.Property;

namespace nicoAE.PresetEffects
{
    public class NormalBlur : IDisposable
    {
        public void Initialize(IHost host, MediaInfo info)
        {
        }

        public IEffectProperty[] GetDefaultProperty()
        {
            return new IEffectProperty[] { new SingleProperty("範囲", 0.0f, 200.0f, 0.0f) };
        }

        public Bitmap ProcessingImage(Bitmap image, IEffectProperty[] property)
        {
            int radius = 0;
            foreach (IEffectProperty p in property)
            {
                if (p.PropertyName == "範囲") radius = (int)Math.Round(((SingleProperty)p).TypeSafeValue);
            }
            if (radius <= 0) return image;

            int w = image.Width, h = image.Height;
            Rectangle rect = new Rectangle(0, 0, w, h);
            BitmapData data = image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int[] argb = new int[w * h];
                Marshal.Copy(data.Scan0, argb, 0, argb.Length);
                // Channels 0 to 2 hold colour times alpha, so transparent pixels add no colour.
                double[][] channels = new double[4][];
                for (int c = 0; c < 4; c++) channels[c] = new double[argb.Length];
                for (int i = 0; i < argb.Length; i++)
                {
                    int a = (argb[i] >> 24) & 0xff;
                    channels[3][i] = a;
                    for (int c = 0; c < 3; c++) channels[c][i] = ((argb[i] >> (16 - 8 * c)) & 0xff) * a;
                }
                // The three boxes' radii add up to the radius, so nothing spreads further than it.
                double[] temp = new double[argb.Length];
                for (int pass = 0; pass < 3; pass++)
                {
                    int k = (radius + pass) / 3;
                    if (k == 0) continue;
                    foreach (double[] channel in channels)
                    {
                        Box(channel, temp, h, w, 1, w, k);
                        Box(temp, channel, w, h, w, 1, k);
                    }
                }
                for (int i = 0; i < argb.Length; i++)
                {
                    double a = channels[3][i];
                    int pixel = (int)Math.Round(Math.Min(a, 255)) << 24;
                    for (int c = 0; c < 3 && a > 0; c++) pixel |= (int)Math.Round(Math.Min(channels[c][i] / a, 255)) << (16 - 8 * c);
                    argb[i] = pixel;
                }
                Marshal.Copy(argb, 0, data.Scan0, argb.Length);
            }
            finally
            {
                image.UnlockBits(data);
            }
            return image;
        }

        /// <summary>
        /// Averages each of the lines of src over 2k + 1 places with a sliding sum, into dst;
        /// places past either end count as transparent.
        /// </summary>
        static void Box(double[] src, double[] dst, int lines, int length, int step, int lineStep, int k)
        {
            for (int line = 0; line < lines; line++)
            {
                int start = line * lineStep;
                double sum = 0;
                for (int i = 0; i <= k && i < length; i++) sum += src[start + i * step];
                for (int i = 0; i < length; i++)
                {
                    dst[start + i * step] = sum / (2 * k + 1);
                    if (i + k + 1 < length) sum += src[start + (i + k + 1) * step];
                    if (i - k >= 0) sum -= src[start + (i - k) * step];
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
