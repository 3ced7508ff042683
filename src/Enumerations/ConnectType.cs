namespace TelvoDex.Enumerations
{
    /// <summary>
    /// How a server group is reached, as the host gives it to Connect; there is one way, Direct.
    /// </summary>
    public enum ConnectType
    {
        Direct = 0
    }
}
