// Stand-in for the host's plug-in SDK: the host's own property rows, each with its name and one
// plain editor that stores what is entered as a keyframe at the cursor.
using System;
using System.Drawing;
using System.Windows.Forms;
using nicoAE.Plugin.Interface;
using nicoAE.Plugin.Property;

namespace nicoAE.Plugin.Controls
{
    public enum SoPEditType
    {
        Point,
    }

    public abstract class ValueEditControl : PropertyEditSkeleton, IPropertyEditControl
    {
        readonly string n;
        IEffectProperty def;

        protected ValueEditControl(string name)
        {
            n = name;
            Label label = new Label();
            label.Text = name;
            label.Dock = DockStyle.Left;
            label.Width = 93;
            label.TextAlign = ContentAlignment.MiddleLeft;
            splitContainer1.Panel1.Controls.Add(label);
        }

        protected T AddEditor<T>(T editor, int left, int width) where T : Control
        {
            editor.SetBounds(left, 0, width, Height);
            splitContainer1.Panel1.Controls.Add(editor);
            return editor;
        }

        public string PropertyName
        {
            get { return n; }
        }

        public void SetDefaultProperty(IEffectProperty property)
        {
            // The editors show the default before def is set, so that their change events store
            // no keyframe for it.
            ShowValue(property);
            def = property;
        }

        public IEffectProperty GetProperty(int frame)
        {
            KeyFrame kf = GetKeyFrame(frame);
            return kf != null ? kf.Property : def;
        }

        protected abstract void ShowValue(IEffectProperty property);

        protected void Store(IEffectProperty property)
        {
            if (def != null) SetProperty(property);
        }
    }

    public class StringEditControl : ValueEditControl
    {
        readonly TextBox textBox;

        public StringEditControl(string name) : base(name)
        {
            textBox = AddEditor(new TextBox(), 98, 300);
            textBox.Multiline = true;
            textBox.TextChanged += (s, e) => Store(new StringProperty(PropertyName, textBox.Text));
        }

        protected override void ShowValue(IEffectProperty property)
        {
            textBox.Text = ((StringProperty)property).TypeSafeValue;
        }
    }

    public class ColorEditControl : ValueEditControl
    {
        readonly Button button;

        public ColorEditControl(string name) : base(name)
        {
            button = AddEditor(new Button(), 98, 48);
            button.Click += (s, e) =>
            {
                using (ColorDialog dlg = new ColorDialog())
                {
                    dlg.Color = button.BackColor;
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        button.BackColor = dlg.Color;
                        Store(new ColorProperty(PropertyName, dlg.Color));
                    }
                }
            };
        }

        protected override void ShowValue(IEffectProperty property)
        {
            button.BackColor = ((ColorProperty)property).TypeSafeValue;
        }
    }

    public class SingleEditControl : ValueEditControl
    {
        readonly NumericUpDown number;

        public SingleEditControl(string name) : base(name)
        {
            number = AddEditor(new NumericUpDown(), 98, 80);
            number.DecimalPlaces = 1;
            number.ValueChanged += (s, e) => Store(new SingleProperty(PropertyName, (float)number.Value, (float)number.Maximum, (float)number.Minimum));
        }

        protected override void ShowValue(IEffectProperty property)
        {
            SingleProperty p = (SingleProperty)property;
            number.Maximum = (decimal)p.Maximum;
            number.Minimum = (decimal)p.Minimum;
            number.Value = (decimal)p.TypeSafeValue;
        }
    }

    public class SizeFOrPointFEditControl : ValueEditControl
    {
        readonly NumericUpDown x;
        readonly NumericUpDown y;

        public SizeFOrPointFEditControl(string name, SoPEditType type) : base(name)
        {
            x = AddEditor(new NumericUpDown(), 98, 80);
            y = AddEditor(new NumericUpDown(), 182, 80);
            foreach (NumericUpDown number in new[] { x, y })
            {
                number.DecimalPlaces = 1;
                number.ValueChanged += (s, e) => Store(new PointFProperty(PropertyName, new PointF((float)x.Value, (float)y.Value),
                    (float)x.Maximum, (float)x.Minimum, (float)y.Maximum, (float)y.Minimum));
            }
        }

        protected override void ShowValue(IEffectProperty property)
        {
            PointFProperty p = (PointFProperty)property;
            x.Maximum = (decimal)p.MaximumX;
            x.Minimum = (decimal)p.MinimumX;
            y.Maximum = (decimal)p.MaximumY;
            y.Minimum = (decimal)p.MinimumY;
            x.Value = (decimal)p.TypeSafeValue.X;
            y.Value = (decimal)p.TypeSafeValue.Y;
        }
    }
}
