namespace TelvoDex.Common
{
    /// <summary>
    /// Result code of a successful reply.
    /// </summary>
    public static class Result
    {
        public const int OK = 0;
    }
}
