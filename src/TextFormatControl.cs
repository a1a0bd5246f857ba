/*
 * Holds a serializable text-format record, a named property that wraps it, and a timeline edit
 * control that reads and edits the record for each frame. GetProperty finds the value at a frame:
 * a keyframe's property, a copy with LetterSpacing and LineHeight blended toward the next
 * keyframe, or the default set through SetDefaultProperty. Both buttons load a clone of the value
 * at CursorPoint into a TextFormat dialog. When the user confirms, the edited clone is stored
 * through SetProperty as a new TextFormatProperty with the same name.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using nicoAE.Plugin.Controls;
using nicoAE.Plugin.Interface;
using System.Drawing;
using nicoAE.Plugin.Utils;
using selveNor;

namespace Cytavik.Effect
{
    /// <summary>
    /// 文字のフォーマットを指定するプロパティです。
    /// </summary>
    [Serializable()]
    public class TextFormatData : ICloneable
    {
        public string FontName = FontFamily.GenericSansSerif.Name;
        public float FontSize = 9.0f;
        public FontStyle FontStyle;
        public byte FontCharSet = 1;

        public StringAlignment TextAlignment = StringAlignment.Center;
        /// <summary>
        /// PositionAlignment defaults to MiddleCenter and is passed to and from the TextFormat dialog
        /// as is.
        /// </summary>
        public int PositionAlignment = (int)PositionAlign.MiddleCenter;

        public int OverSampling;
        public int LetterSpacing;
        public int LineHeight;
        public int EdgeType;

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every field is a value type or an immutable
        /// string, so the copy can be changed without affecting the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }


    /// <summary>
    /// 文字のフォーマットを指定するプロパティです。
    /// </summary>
    [Serializable()]
    public class TextFormatProperty : IEffectProperty {
        private TextFormatData val = null;
        private string n = "";
        
        /// <summary>
        /// A null defProp is replaced by a fresh TextFormatData with the field defaults. Any other
        /// defProp is stored as the same instance, not a copy, so later edits to that object show
        /// through this property.
        /// </summary>
        public TextFormatProperty(string name, TextFormatData defProp)
        {
            n = name;
            if (defProp == null)
            {
                val = new TextFormatData();
            }
            else
            {
                val = defProp;
            }
        }

        public string PropertyName
        {
            get {
                return n;
            }
        }

        public object Value
        {
            get
            {
                return val;
            }
            set
            {
                // The cast throws InvalidCastException for any non-null object that is not a
                // TextFormatData.
                val = (TextFormatData)value;
            }
        }

        public TextFormatData TypeSafeValue
        {
            get
            {
                return val;
            }
            set
            {
                val = value;
            }
        }
    }

    public class TextFormatControl
        : PropertyEditSkeleton
        , IPropertyEditControl
        , IScalingTimeline
        , ISynchronizeKeyFrame
    {
        /// <summary>
        /// InitializeComponent must run first because it creates label1, which receives the name.
        /// </summary>
        public TextFormatControl(string name)
        {
            InitializeComponent();
            n = name;
            label1.Text = n;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region ここから編集はとても危険

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.button2);
            this.splitContainer1.Panel1.Controls.Add(this.button1);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 17);
            this.label1.TabIndex = 0;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button1.Location = new System.Drawing.Point(146, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(36, 17);
            this.button1.TabIndex = 1;
            this.button1.Text = "詳細";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button2.Location = new System.Drawing.Point(98, 0);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(48, 17);
            this.button2.TabIndex = 2;
            this.button2.Text = "フォント";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // TextFormatControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TextFormatControl";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private IContainer components;
        private Button button1;
        private Label label1;
        private Button button2;

        #endregion

        private string n = "";
        /// <summary>
        /// This is what GetProperty returns for a frame with no keyframe, so it stays null until
        /// SetDefaultProperty is called.
        /// </summary>
        private TextFormatProperty def;

        public string PropertyName
        {
            get
            {
                return n;
            }
        }

        public override int SplitterDistance
        {
            get
            {
                return base.SplitterDistance;
            }
            set
            {
                base.SplitterDistance = value;
                // The buttons are placed right to left from the splitter. With value 200, button1
                // (width 36) gets Left 160 and ends at 196, and button2 (width 48) gets Left 112
                // and ends at 160, directly beside button1.
                button1.Left = value - button1.Width - 4;
                button2.Left = value - button1.Width - button2.Width - 4;
            }
        }

        public void SetDefaultProperty(IEffectProperty property)
        {
            // The cast throws if the property is not a TextFormatProperty.
            def = (TextFormatProperty)property;
        }

        //プロパティを取り出す。
        public IEffectProperty GetProperty(int index)
        {
            KeyFrame kf = GetKeyFrame(index);
            if (kf != null) {
                // Blending happens only for an INIT_AND_RETURN keyframe and only when index lies
                // away from that keyframe's own frame. On the keyframe's frame its stored value is
                // returned unchanged.
                if (kf.Type == KeyFrameType.INIT_AND_RETURN && index != kf.Frame) {
                    KeyFrame nextKf = GetNextKeyFrame(kf.Frame);
                    if (nextKf != null) {
                        // The stored data is cloned so that writing blended values does not alter
                        // the keyframe itself. All fields other than the two blended ones come
                        // from the earlier keyframe.
                        TextFormatData p = (TextFormatData)((TextFormatProperty)kf.Property).TypeSafeValue.Clone();
                        TextFormatData np = ((TextFormatProperty)nextKf.Property).TypeSafeValue;
                        // Each blended value comes from PluginUtils.CalcParameter, given both
                        // keyframes' frames and values and the requested index.
                        p.LetterSpacing = PluginUtils.CalcParameter(kf.Frame, p.LetterSpacing, nextKf.Frame, np.LetterSpacing, index);
                        p.LineHeight = PluginUtils.CalcParameter(kf.Frame, p.LineHeight, nextKf.Frame, np.LineHeight, index);
                        return new TextFormatProperty(n, p);
                    }
                    else return kf.Property;
                }
                else {
                    // For any other keyframe type, its value holds unchanged for the requested
                    // frame.
                    return kf.Property;
                }
            }
            return def;
        }

        private void label1_Click(object sender, EventArgs e)
        {
            // Clicking the label raises the control's Enter event, as if the control had received
            // focus.
            OnEnter(e);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            using (TextFormat dlg = new TextFormat())
            {
                // The dialog works on a clone, so cancelling leaves the stored keyframe or default
                // untouched.
                TextFormatData pd = (TextFormatData)((TextFormatProperty)GetProperty(CursorPoint)).TypeSafeValue.Clone();
                dlg.FontName = pd.FontName;
                dlg.FontSize = pd.FontSize;
                dlg.FontStyle = pd.FontStyle;
                dlg.FontCharSet = pd.FontCharSet;
                dlg.TextAlignment = pd.TextAlignment;
                dlg.PositionAlignment = pd.PositionAlignment;
                dlg.EdgeType = pd.EdgeType;
                dlg.OverSampling = pd.OverSampling;
                dlg.LetterSpacing = pd.LetterSpacing;
                dlg.LineHeight = pd.LineHeight;
                // The clone is written back only when the dialog returns OK, and every field is
                // copied back, not just those the user changed.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    pd.FontName = dlg.FontName;
                    pd.FontSize = dlg.FontSize;
                    pd.FontStyle = dlg.FontStyle;
                    pd.FontCharSet = dlg.FontCharSet;
                    pd.TextAlignment = dlg.TextAlignment;
                    pd.PositionAlignment = dlg.PositionAlignment;
                    pd.EdgeType = dlg.EdgeType;
                    pd.OverSampling = dlg.OverSampling;
                    pd.LetterSpacing = dlg.LetterSpacing;
                    pd.LineHeight = dlg.LineHeight;
                    // A new property is created under the control's own name, and SetProperty
                    // stores it.
                    SetProperty(new TextFormatProperty(n, pd));
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            using (TextFormat dlg = new TextFormat())
            {
                TextFormatData pd = (TextFormatData)((TextFormatProperty)GetProperty(CursorPoint)).TypeSafeValue.Clone();
                dlg.FontName = pd.FontName;
                dlg.FontSize = pd.FontSize;
                dlg.FontStyle = pd.FontStyle;
                dlg.FontCharSet = pd.FontCharSet;
                dlg.TextAlignment = pd.TextAlignment;
                dlg.PositionAlignment = pd.PositionAlignment;
                dlg.EdgeType = pd.EdgeType;
                dlg.OverSampling = pd.OverSampling;
                dlg.LetterSpacing = pd.LetterSpacing;
                dlg.LineHeight = pd.LineHeight;
                // This is the same round trip as the details button, but the dialog is opened
                // through ShowFontDialog, whose true result plays the role of OK.
                if (dlg.ShowFontDialog(this))
                {
                    pd.FontName = dlg.FontName;
                    pd.FontSize = dlg.FontSize;
                    pd.FontStyle = dlg.FontStyle;
                    pd.FontCharSet = dlg.FontCharSet;
                    pd.TextAlignment = dlg.TextAlignment;
                    pd.PositionAlignment = dlg.PositionAlignment;
                    pd.EdgeType = dlg.EdgeType;
                    pd.OverSampling = dlg.OverSampling;
                    pd.LetterSpacing = dlg.LetterSpacing;
                    pd.LineHeight = dlg.LineHeight;
                    SetProperty(new TextFormatProperty(n, pd));
                }
            }
        }
    }
}
