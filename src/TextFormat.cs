/*
 * A modal dialog for a text format. It has a button that opens the standard font dialog, three
 * lists for line alignment, screen anchor and corner shape, and number boxes for oversampling (0
 * to 7) and for letter spacing and line height in percent (-100 to 1000). The list and number
 * properties read and write the controls directly. The font is kept in fields and only shown on
 * the button. A caller sets the properties, calls ShowDialog, and reads the properties back when
 * the result is OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace selveNor
{
    /// <summary>
    /// 書式の詳細を編集するダイアログです。
    /// </summary>
    public class TextFormat : Form
    {
        public TextFormat()
        {
            InitializeComponent();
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
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 21);
            this.label1.Text = "フォント";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(138, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(180, 23);
            this.button1.TabIndex = 0;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 21);
            this.label2.Text = "文字揃え";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Items.AddRange(new object[] { "左揃え", "中央揃え", "右揃え" });
            this.comboBox1.Location = new System.Drawing.Point(138, 41);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(180, 21);
            this.comboBox1.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 21);
            this.label3.Text = "配置";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.Items.AddRange(new object[] { "左上", "上", "右上", "左", "中央", "右", "左下", "下", "右下" });
            this.comboBox2.Location = new System.Drawing.Point(138, 68);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(180, 21);
            this.comboBox2.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 95);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(120, 21);
            this.label4.Text = "縁の形";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBox3
            // 
            this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3.Items.AddRange(new object[] { "マイター", "ラウンド", "ベベル" });
            this.comboBox3.Location = new System.Drawing.Point(138, 95);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.Size = new System.Drawing.Size(180, 21);
            this.comboBox3.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(12, 122);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(120, 21);
            this.label5.Text = "オーバーサンプリング";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(138, 122);
            this.numericUpDown1.Maximum = new decimal(new int[] { 7, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(80, 21);
            this.numericUpDown1.TabIndex = 4;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(12, 149);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(120, 21);
            this.label6.Text = "文字間隔（％）";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDown2
            // 
            this.numericUpDown2.Location = new System.Drawing.Point(138, 149);
            this.numericUpDown2.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numericUpDown2.Minimum = new decimal(new int[] { 100, 0, 0, -2147483648 });
            this.numericUpDown2.Name = "numericUpDown2";
            this.numericUpDown2.Size = new System.Drawing.Size(80, 21);
            this.numericUpDown2.TabIndex = 5;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(12, 176);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(120, 21);
            this.label7.Text = "行間（％）";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDown3
            // 
            this.numericUpDown3.Location = new System.Drawing.Point(138, 176);
            this.numericUpDown3.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numericUpDown3.Minimum = new decimal(new int[] { 100, 0, 0, -2147483648 });
            this.numericUpDown3.Name = "numericUpDown3";
            this.numericUpDown3.Size = new System.Drawing.Size(80, 21);
            this.numericUpDown3.TabIndex = 6;
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2.Location = new System.Drawing.Point(162, 210);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 7;
            this.button2.Text = "OK";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button3.Location = new System.Drawing.Point(243, 210);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 8;
            this.button3.Text = "キャンセル";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // TextFormat
            // 
            this.AcceptButton = this.button2;
            this.CancelButton = this.button3;
            this.ClientSize = new System.Drawing.Size(330, 245);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.label1, this.button1, this.label2, this.comboBox1, this.label3, this.comboBox2,
                this.label4, this.comboBox3, this.label5, this.numericUpDown1, this.label6,
                this.numericUpDown2, this.label7, this.numericUpDown3, this.button2, this.button3 });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextFormat";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "書式";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).EndInit();
            this.ResumeLayout(false);

        }

        private IContainer components;
        private Label label1;
        private Button button1;
        private Label label2;
        private ComboBox comboBox1;
        private Label label3;
        private ComboBox comboBox2;
        private Label label4;
        private ComboBox comboBox3;
        private Label label5;
        private NumericUpDown numericUpDown1;
        private Label label6;
        private NumericUpDown numericUpDown2;
        private Label label7;
        private NumericUpDown numericUpDown3;
        private Button button2;
        private Button button3;

        #endregion

        /// <summary>
        /// The font name and size are kept here and shown on button1 by ShowFont. FontStyle and
        /// FontCharSet are not shown anywhere.
        /// </summary>
        private string fontName;
        private float fontSize;

        public string FontName
        {
            get { return fontName; }
            set { fontName = value; ShowFont(); }
        }

        public float FontSize
        {
            get { return fontSize; }
            set { fontSize = value; ShowFont(); }
        }

        public FontStyle FontStyle { get; set; }

        public byte FontCharSet { get; set; }

        public StringAlignment TextAlignment
        {
            // List indices 0, 1 and 2 map to Near, Center and Far. When nothing is selected,
            // SelectedIndex is -1, which casts to no defined StringAlignment.
            get { return (StringAlignment)comboBox1.SelectedIndex; }
            set { comboBox1.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Cytavik.Effect.PositionAlign の値
        /// </summary>
        public int PositionAlignment
        {
            get { return comboBox2.SelectedIndex; }
            set { comboBox2.SelectedIndex = value; }
        }

        /// <summary>
        /// Cytavik.Effect.EdgeTypes の値
        /// </summary>
        public int EdgeType
        {
            get { return comboBox3.SelectedIndex; }
            set { comboBox3.SelectedIndex = value; }
        }

        public int OverSampling
        {
            // The box has no decimal places, so the cast loses nothing. A value outside 0 to 7
            // makes NumericUpDown throw ArgumentOutOfRangeException.
            get { return (int)numericUpDown1.Value; }
            set { numericUpDown1.Value = value; }
        }

        public int LetterSpacing
        {
            get { return (int)numericUpDown2.Value; }
            set { numericUpDown2.Value = value; }
        }

        public int LineHeight
        {
            get { return (int)numericUpDown3.Value; }
            set { numericUpDown3.Value = value; }
        }

        /// <summary>
        /// フォントダイアログを開き、OKならフォントの設定を書き換えてtrueを返す
        /// </summary>
        public bool ShowFontDialog(IWin32Window owner)
        {
            using (FontDialog dlg = new FontDialog())
            {
                // The Font constructor throws ArgumentException when fontSize is not above zero,
                // so FontSize must be set before this is called.
                dlg.Font = new Font(fontName, fontSize, FontStyle, GraphicsUnit.Point, FontCharSet);
                if (dlg.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }
                fontName = dlg.Font.Name;
                // The size is read in points to match GraphicsUnit.Point above, so reopening the
                // dialog keeps the same size.
                fontSize = dlg.Font.SizeInPoints;
                FontStyle = dlg.Font.Style;
                FontCharSet = dlg.Font.GdiCharSet;
                ShowFont();
                return true;
            }
        }

        private void ShowFont()
        {
            button1.Text = fontName + " " + fontSize + "pt";
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The result is not needed here, because ShowFontDialog has already updated the fields
            // and the button text.
            ShowFontDialog(this);
        }
    }
}
