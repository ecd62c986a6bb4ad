// Stand-in for the Android platform (Java.Lang, Java.Util, Java.Interop): only the members the app calls.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of every platform object; wraps a plain value for Tag and AnimatedValue.
    /// </summary>
    public class Object : IDisposable
    {
        private readonly object _value;

        public Object()
        {
        }

        private Object(object value)
        {
            _value = value;
        }

        public static explicit operator Object(int value) => new Object(value);

        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public static explicit operator int(Object value) => Convert.ToInt32(value._value);

        public override bool Equals(object obj) => obj is Object o && _value != null ? Equals(_value, o._value) : ReferenceEquals(this, obj);

        public override int GetHashCode() => _value?.GetHashCode() ?? base.GetHashCode();

        public override string ToString() => _value?.ToString() ?? base.ToString();

        public void Dispose()
        {
        }
    }

    public interface ICharSequence
    {
    }
}

namespace Java.Util
{
    public class Locale
    {
        public static Locale Default => new Locale { Language = Android.Host.Device.Language };

        public string Language { get; private set; }
    }
}

namespace Java.Interop
{
    /// <summary>
    /// Marks a member exported to Java; nothing here reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
    }
}
