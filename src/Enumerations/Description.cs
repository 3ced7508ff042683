/*
 * Reasons attached to a ResponseCode, which the host reads from DeviceEventArgs.Description. After
 * Default, the numbers run without gaps from 1 to 46 in ordinal order of the names. A host that
 * stores or compares the numeric values depends on every number staying as it is.
 */
namespace TelvoDex.Enumerations
{
    /// <summary>
    /// The reason that goes with a ResponseCode (why a request failed, why a connection closed).
    /// Default (0) is the value of a DeviceEventArgs that gives no reason.
    /// </summary>
    public enum Description
    {
        /// <summary>
        /// An answer with no reason prints as "Default" when the example reports a refused sign-in.
        /// </summary>
        Default = 0,
        AddressNotIncluded = 1,
        BandwidthLimitFull = 2,
        BannedUserAccount = 3,
        CameraAuthority = 4,
        DBError = 5,
        DDNSConnectionRefused = 6,
        DeviceFull = 7,
        DeviceModelMismatch = 8,
        DiskNoMoreFreeSpace = 9,
        DuplicateAddressesNotAllowed = 10,
        DuplicateItemEncountered = 11,
        DuplicateNamesNotAllowed = 12,
        Exception = 13,
        FailedToReceive = 14,
        FailedToSend = 15,
        GracefulShutdown = 16,
        IPOLISDDNSIDNotFound = 17,
        InvalidDrivePath = 18,
        InvalidFile = 19,
        InvalidLicense = 20,
        InvalidNetworkDrivePath = 21,
        InvalidUSBHDDPath = 22,
        MacConflicted = 23,
        MacMismatch = 24,
        MediaFull = 25,
        MinDiskSpaceInsufficient = 26,
        NetworkError = 27,
        NoAllocatedDisks = 28,
        NoUserPermissions = 29,
        NotConnected = 30,
        NotEnoughDiskSpace = 31,
        NotSupportModel = 32,
        ObjectNotExist = 33,
        ParameterInvalid = 34,
        PasswordInvalid = 35,
        RecordingTimeTooShort = 36,
        RequestDenied = 37,
        UnauthorizedUserAccount = 38,
        UseSystemRestart = 39,
        UserAlreadyConnected = 40,
        UserCountExceeded = 41,
        UserFull = 42,
        UserGroupFull = 43,
        UserNotFound = 44,
        VersionMismatch = 45,
        WindowsLogonFailed = 46
    }
}
