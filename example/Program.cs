// The start: a short program that does the host's part. It loads the effect, shows its property
// rows with their defaults, and previews a blank frame through the effect at the slider's frame.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cytavik.Effect;
using nicoAE.Plugin;
using nicoAE.Plugin.Controls;
using nicoAE.Plugin.Interface;

namespace Example
{
    /// <summary>
    /// Plays the host. The form is handed to the effect's Initialize as the IHost, and it lays out
    /// the property rows, the frame slider and the preview.
    /// </summary>
    class HostForm : Form, IHost
    {
        readonly SelveNor effect = new SelveNor();
        /// <summary>
        /// Rows are kept in the order GetControls returns them, and Render passes their properties
        /// in that same order. Each row is cast to PropertyEditSkeleton, so a row of any other type
        /// throws InvalidCastException.
        /// </summary>
        readonly IPropertyEditControl[] rows;
        /// <summary>
        /// Frames run from 0 to 100. The slider's value sets every row's cursor and also picks the
        /// frame whose properties are rendered.
        /// </summary>
        readonly TrackBar slider = new TrackBar { Dock = DockStyle.Top, Maximum = 100, TickFrequency = 10 };
        readonly PictureBox preview = new PictureBox { Dock = DockStyle.Top, Height = 360 };

        HostForm()
        {
            Text = effect.PluginName;
            ClientSize = new Size(660, 680);
            effect.Initialize(this, new MediaInfo());
            rows = effect.GetControls();
            IEffectProperty[] defaults = effect.GetDefaultProperty();
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            foreach (IPropertyEditControl row in rows)
            {
                // First throws InvalidOperationException when no default has the row's name, so
                // every row needs a matching default.
                row.SetDefaultProperty(defaults.First(p => p.PropertyName == row.PropertyName));
                PropertyEditSkeleton control = (PropertyEditSkeleton)row;
                control.Width = 640;
                control.SplitterDistance = 400;
                control.PropertyChanged += (s, e) => Render();
                panel.Controls.Add(control);
            }
            slider.ValueChanged += (s, e) =>
            {
                // The cursors move before Render, so later edits store their keyframes at this
                // frame.
                foreach (PropertyEditSkeleton row in rows) row.CursorPoint = slider.Value;
                Render();
            };
            Controls.Add(panel);
            Controls.Add(slider);
            Controls.Add(preview);
            Render();
        }

        void Render()
        {
            // A new blank frame is made for each render, because the effect is given the bitmap
            // itself and may draw on it.
            Bitmap frame = new Bitmap(640, 360);
            using (Graphics g = Graphics.FromImage(frame)) g.Clear(Color.LightSteelBlue);
            if (preview.Image != null) preview.Image.Dispose();
            preview.Image = effect.ProcessingImage(frame, rows.Select(row => row.GetProperty(slider.Value)).ToArray());
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            effect.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Windows Forms and the common dialogs that the rows open need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new HostForm());
        }
    }
}
