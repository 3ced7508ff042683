namespace TelvoDex.Utility
{
    /// <summary>
    /// Byte-array helpers.
    /// </summary>
    public static class BufferManipulations
    {
        /// <summary>
        /// True when both arrays have the same length and bytes.
        /// </summary>
        public static bool CompareByteArrays(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;

            if (a.Length != b.Length)
                return false;

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }
    }
}
