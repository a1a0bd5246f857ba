// Stand-in for the host program's plug-in SDK: the interfaces and types through which the host
// loads an effect, hands it frames and keeps each property's keyframes. Only what the effect uses.
using System;
using System.Drawing;
using nicoAE.Plugin.Interface;

namespace nicoAE.Plugin
{
    [Flags]
    public enum MediaType
    {
        Unknown = 1,
        Image = 2,
    }

    /// <summary>
    /// The host program, handed to an effect's Initialize.
    /// </summary>
    public interface IHost
    {
    }

    /// <summary>
    /// What the host knows of the media that an effect is put on.
    /// </summary>
    public class MediaInfo
    {
    }
}

namespace nicoAE.Plugin.Interface
{
    public interface IEffect : IDisposable
    {
        string PluginName { get; }
        string Category { get; }
        MediaType CorrespondingType { get; }
        bool PresetProperty { get; }
        IPropertyEditControl[] GetControls();
        IEffectProperty[] GetDefaultProperty();
        KeyFrame[] GetPresetProperty(int index, string propertyName);
        void Initialize(IHost host, MediaInfo info);
        byte[] ProcessingAudio(byte[] audio, IEffectProperty[] property);
        Bitmap ProcessingImage(Bitmap image, IEffectProperty[] property);
    }

    public interface IEffectProperty
    {
        string PropertyName { get; }
        object Value { get; set; }
    }

    /// <summary>
    /// A property row of the host's effect panel.
    /// </summary>
    public interface IPropertyEditControl
    {
        string PropertyName { get; }
        void SetDefaultProperty(IEffectProperty property);
        IEffectProperty GetProperty(int frame);
    }

    public interface IScalingTimeline
    {
    }

    public interface ISynchronizeKeyFrame
    {
    }

    public enum KeyFrameType
    {
        /// <summary>
        /// Blends from this keyframe towards the next one.
        /// </summary>
        INIT_AND_RETURN,
    }

    public class KeyFrame
    {
        public int Frame { get; set; }
        public KeyFrameType Type { get; set; }
        public IEffectProperty Property { get; set; }
    }
}
