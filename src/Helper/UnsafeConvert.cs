using System.Runtime.CompilerServices;

namespace QuaviNia.TaldeTia;

public static class UnsafeConvert
{
    /// <summary>
    /// The object as T, unchecked; the caller knows the object is a T.
    /// </summary>
    public static T As<T>(object value) where T : class
    {
        return Unsafe.As<T>(value);
    }
}
