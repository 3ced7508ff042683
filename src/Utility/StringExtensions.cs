namespace TelvoDex.Utility
{
    /// <summary>
    /// Attribute text to numbers as extension methods, parsed as ObjectByteArrayConverter does.
    /// </summary>
    public static class StringExtensions
    {
        public static int ToInt32(this string str)
        {
            return ObjectByteArrayConverter.ToInt32(str);
        }

        public static uint ToUInt32(this string str)
        {
            return ObjectByteArrayConverter.ToUInt32(str);
        }
    }
}
