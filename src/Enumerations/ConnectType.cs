namespace TelvoDex.Enumerations
{
    /// <summary>
    /// How a server group is reached; passed through to the group's master connection.
    /// </summary>
    public enum ConnectType
    {
        Direct = 0
    }
}
