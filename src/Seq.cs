namespace TelvoDex
{
    /// <summary>
    /// Sequence numbers for requests whose reply the library does not match itself.
    /// </summary>
    public static class Seq
    {
        static int _value;

        public static ushort Increment()
        {
            return (ushort)System.Threading.Interlocked.Increment(ref _value);
        }
    }
}
