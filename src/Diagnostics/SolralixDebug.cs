using System.Diagnostics;

namespace TelvoDex.Diagnostics
{
    /// <summary>
    /// The library's log: each line goes to the trace listeners.
    /// </summary>
    public static class SolralixDebug
    {
        public static void WriteLine(object value)
        {
            Trace.WriteLine(value);
        }
    }
}
