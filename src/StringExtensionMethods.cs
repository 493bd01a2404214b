/// <summary>
/// Parses a string into enum T, ignoring case, and returns defaultValue for null or empty input; an
/// unknown name throws.
/// </summary>
public static class StringExtensionMethods
{
    public static T ToEnum<T>(this string value, T defaultValue) where T: System.Enum
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }
        return (T) System.Enum.Parse(typeof(T), value, true);
    }
}
