namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Kind of an unasked server event, as DeviceEventArgs.EventCode carries it to the host.
    /// Numbered from 1, so a response's unset EventCode matches no member.
    /// </summary>
    public enum EventCode
    {
        DeviceAreaZoomEvent = 1,
        DeviceAutoScan = 2,
        DeviceEvent = 3,
        DeviceIpInstall = 4,
        DiskFailure = 5,
        DiskFull = 6,
        HttpPortChangeEvent = 7,
        IV_RULE_INFO = 8,
        InsufficientDiskSpace = 9,
        InvalidLicense = 10,
        MediaEvent = 11,
        MediaInfoChangeEvent = 12,
        NTPStatusEvent = 13,
        ObjectEvent = 14,
        RAIDStatusError = 15,
        RAIDStatusInfo = 16,
        RAIDStatusRebuildFailed = 17,
        RecordDiskChangeEvent = 18,
        SetupAuthEvent = 19,
        SystemLogEvent = 20,
        VideoInfoChangeEvent = 21
    }
}
