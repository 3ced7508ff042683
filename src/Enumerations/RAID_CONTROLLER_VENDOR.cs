namespace TelvoDex.Enumerations
{
    /// <summary>
    /// RAID controller vendor of a disk group; the RAID status events give none.
    /// </summary>
    public enum RAID_CONTROLLER_VENDOR
    {
    }
}
