// Stand-in for the host's plug-in SDK: the property values that effects and rows hand each other.
using System.Drawing;
using nicoAE.Plugin.Interface;

namespace nicoAE.Plugin.Property
{
    public abstract class EffectProperty<T> : IEffectProperty
    {
        protected EffectProperty(string name, T value)
        {
            PropertyName = name;
            TypeSafeValue = value;
        }

        public string PropertyName { get; private set; }

        public T TypeSafeValue { get; set; }

        public object Value
        {
            get { return TypeSafeValue; }
            set { TypeSafeValue = (T)value; }
        }
    }

    public class StringProperty : EffectProperty<string>
    {
        public StringProperty(string name, string value) : base(name, value) { }
    }

    public class ColorProperty : EffectProperty<Color>
    {
        public ColorProperty(string name, Color value) : base(name, value) { }
    }

    public class SingleProperty : EffectProperty<float>
    {
        public SingleProperty(string name, float value, float maximum, float minimum) : base(name, value)
        {
            Maximum = maximum;
            Minimum = minimum;
        }

        public float Maximum { get; private set; }
        public float Minimum { get; private set; }
    }

    public class PointFProperty : EffectProperty<PointF>
    {
        public PointFProperty(string name, PointF value, float maximumX, float minimumX, float maximumY, float minimumY) : base(name, value)
        {
            MaximumX = maximumX;
            MinimumX = minimumX;
            MaximumY = maximumY;
            MinimumY = minimumY;
        }

        public float MaximumX { get; private set; }
        public float MinimumX { get; private set; }
        public float MaximumY { get; private set; }
        public float MinimumY { get; private set; }
    }
}
