namespace TelvoDex.Structs
{
    /// <summary>
    /// The tracks of overlapping recordings: m_nTrack values are used in m_nTrackValue.
    /// </summary>
    public class VNP_OVERLAP_TRACK
    {
        public uint m_nTrack;
        public uint[] m_nTrackValue = new uint[16];
    }
}
