namespace TelvoDex.Enumerations
{
    /// <summary>
    /// RAID controller vendor of a disk group, as the RAID status events give it.
    /// </summary>
    public enum RAID_CONTROLLER_VENDOR
    {
    }
}
