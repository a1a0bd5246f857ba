/*
 * Tests TextFormatControl, a row of keyframed text formats, in two ways: reading values between
 * key frames, and editing the key frame at the cursor through the TextFormat dialog that the row's
 * button opens. The helpers build format properties, read the data at a frame and find named child
 * controls. A timer drives the dialog while the button click has not yet returned. The dialog test
 * hosts the row in a shown form before clicking.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cytavik.Effect;
using selveNor;
using Xunit;

namespace SelveNor.Tests
{
    public class TextFormatControlTests
    {
        /// <summary>
        /// Fixes the edge type at Bevel so the test can check that fields the row does not blend
        /// pass through unchanged.
        /// </summary>
        static TextFormatProperty Format(int letterSpacing, int lineHeight, string fontName)
        {
            return new TextFormatProperty("書式", new TextFormatData { LetterSpacing = letterSpacing, LineHeight = lineHeight, FontName = fontName, EdgeType = (int)EdgeTypes.Bevel });
        }

        /// <summary>
        /// The cast throws InvalidCastException if the row returns another property type at that
        /// frame.
        /// </summary>
        static TextFormatData At(TextFormatControl row, int frame)
        {
            return ((TextFormatProperty)row.GetProperty(frame)).TypeSafeValue;
        }

        [Fact]
        public void GetPropertyBlendsSpacingBetweenKeyFramesAndKeepsTheRest()
        {
            TextFormatControl row = new TextFormatControl("書式");
            TextFormatProperty def = new TextFormatProperty("書式", null);
            row.SetDefaultProperty(def);
            TextFormatProperty first = Format(0, 100, "IPAGothic");
            TextFormatProperty second = Format(50, 0, "DejaVu Serif");
            row.CursorPoint = 10;
            row.SetProperty(first);
            row.CursorPoint = 20;
            row.SetProperty(second);

            // Frame 5 lies before the first key frame at 10, so the row returns the default
            // property instance itself.
            Assert.Same(def, row.GetProperty(5));
            TextFormatData between = At(row, 15);
            // Frame 15 is halfway from 10 to 20: spacing from 0 to 50 gives 25, and line height
            // from 100 to 0 gives 50.
            Assert.Equal(25, between.LetterSpacing);
            Assert.Equal(50, between.LineHeight);
            // The font name is not blended but comes from the earlier key frame, and that key
            // frame's own data stays unmodified.
            Assert.Equal("IPAGothic", between.FontName);
            Assert.Equal((int)EdgeTypes.Bevel, between.EdgeType);
            Assert.Equal(0, first.TypeSafeValue.LetterSpacing);
            Assert.Same(first, row.GetProperty(10));
            Assert.Same(second, row.GetProperty(20));
            // Past the last key frame the row keeps returning that key frame's instance.
            Assert.Same(second, row.GetProperty(30));
        }

        /// <summary>
        /// Searches all descendants; Single throws unless exactly one control has the name.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks the row's button, and acts on the dialog that it opens once the dialog shows.
        /// </summary>
        static void ClickAndAnswer(TextFormatControl row, string button, Action<TextFormat> answer)
        {
            // Carries a failure out of the tick handler so it is rethrown after the click returns,
            // and an assertion failing inside the dialog fails the test.
            Exception failure = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                TextFormat dlg = Application.OpenForms.OfType<TextFormat>().FirstOrDefault(f => f.Visible);
                if (dlg == null) return;
                // Stops polling before answering, so the answer runs only once even while the
                // dialog stays open.
                timer.Stop();
                // On failure, setting DialogResult to Cancel closes the dialog so the click can
                // return.
                try { answer(dlg); }
                catch (Exception ex) { failure = ex; dlg.DialogResult = DialogResult.Cancel; }
            };
            timer.Start();
            Find<Button>(row, button).PerformClick();
            timer.Dispose();
            if (failure != null) throw failure;
        }

        [Fact]
        public void DetailButtonEditsTheFormatAtTheCursorThroughTheDialog()
        {
            using (Form host = new Form())
            {
                TextFormatControl row = new TextFormatControl("書式");
                row.SetDefaultProperty(new TextFormatProperty("書式", null));
                host.Controls.Add(row);
                host.Show();
                row.CursorPoint = 7;
                row.SetProperty(new TextFormatProperty("書式", new TextFormatData
                {
                    TextAlignment = StringAlignment.Near, PositionAlignment = (int)PositionAlign.TopRight,
                    EdgeType = (int)EdgeTypes.Rounded, OverSampling = 1, LetterSpacing = 30, LineHeight = -10,
                }));
                int changes = 0;
                row.PropertyChanged += (s, e) => changes++;

                ClickAndAnswer(row, "button1", dlg =>
                {
                    // The dialog opens filled from the key frame at the cursor, with Near,
                    // TopRight and Rounded shown as indexes 0, 2 and 1.
                    Assert.Equal(0, Find<ComboBox>(dlg, "comboBox1").SelectedIndex);
                    Assert.Equal(2, Find<ComboBox>(dlg, "comboBox2").SelectedIndex);
                    Assert.Equal(1, Find<ComboBox>(dlg, "comboBox3").SelectedIndex);
                    Assert.Equal(1, Find<NumericUpDown>(dlg, "numericUpDown1").Value);
                    Assert.Equal(30, Find<NumericUpDown>(dlg, "numericUpDown2").Value);
                    Assert.Equal(-10, Find<NumericUpDown>(dlg, "numericUpDown3").Value);
                    Find<ComboBox>(dlg, "comboBox1").SelectedIndex = 2;
                    Find<ComboBox>(dlg, "comboBox2").SelectedIndex = 6;
                    Find<ComboBox>(dlg, "comboBox3").SelectedIndex = 2;
                    Find<NumericUpDown>(dlg, "numericUpDown1").Value = 3;
                    Find<NumericUpDown>(dlg, "numericUpDown2").Value = -20;
                    Find<NumericUpDown>(dlg, "numericUpDown3").Value = 40;
                    Find<Button>(dlg, "button2").PerformClick();
                });

                TextFormatData stored = At(row, 7);
                // Confirming with button2 raised PropertyChanged once and stored indexes 2, 6 and
                // 2 as Far, BottomLeft and Bevel.
                Assert.Equal(1, changes);
                Assert.Equal(StringAlignment.Far, stored.TextAlignment);
                Assert.Equal((int)PositionAlign.BottomLeft, stored.PositionAlignment);
                Assert.Equal((int)EdgeTypes.Bevel, stored.EdgeType);
                Assert.Equal(3, stored.OverSampling);
                Assert.Equal(-20, stored.LetterSpacing);
                Assert.Equal(40, stored.LineHeight);
                // The key frame never set a font name, so it keeps the TextFormatData default.
                Assert.Equal(new TextFormatData().FontName, stored.FontName);

                ClickAndAnswer(row, "button1", dlg =>
                {
                    Find<NumericUpDown>(dlg, "numericUpDown2").Value = 90;
                    Find<Button>(dlg, "button3").PerformClick();
                });
                // Closing with button3 discards the edit: no new change event, and spacing stays
                // at -20.
                Assert.Equal(1, changes);
                Assert.Equal(-20, At(row, 7).LetterSpacing);
            }
        }
    }
}
