// Stand-in for the host's plug-in SDK: the base of every property row. Panel1 of splitContainer1
// holds the row's name and editors; Panel2 is left to the host's timeline.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using nicoAE.Plugin.Interface;

namespace nicoAE.Plugin.Controls
{
    public class PropertyEditSkeleton : UserControl
    {
        protected SplitContainer splitContainer1;
        readonly List<KeyFrame> keyFrames = new List<KeyFrame>();

        /// <summary>
        /// Raised when the row stores a keyframe, so that the host renders again.
        /// </summary>
        public event EventHandler PropertyChanged;

        public PropertyEditSkeleton()
        {
            Size = new Size(640, 22);
            splitContainer1 = new SplitContainer();
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel1;
            Controls.Add(splitContainer1);
        }

        public virtual int SplitterDistance
        {
            get { return splitContainer1.SplitterDistance; }
            set { splitContainer1.SplitterDistance = value; }
        }

        /// <summary>
        /// The frame under the host's cursor.
        /// </summary>
        public int CursorPoint { get; set; }

        /// <summary>
        /// Stores p as a keyframe at CursorPoint, in place of one already there.
        /// </summary>
        public void SetProperty(IEffectProperty p)
        {
            keyFrames.RemoveAll(k => k.Frame == CursorPoint);
            keyFrames.Add(new KeyFrame { Frame = CursorPoint, Type = KeyFrameType.INIT_AND_RETURN, Property = p });
            keyFrames.Sort((a, b) => a.Frame.CompareTo(b.Frame));
            if (PropertyChanged != null) PropertyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The keyframe at or before frame, or null.
        /// </summary>
        protected KeyFrame GetKeyFrame(int frame)
        {
            return keyFrames.FindLast(k => k.Frame <= frame);
        }

        /// <summary>
        /// The first keyframe after frame, or null.
        /// </summary>
        protected KeyFrame GetNextKeyFrame(int frame)
        {
            return keyFrames.Find(k => k.Frame > frame);
        }
    }
}
