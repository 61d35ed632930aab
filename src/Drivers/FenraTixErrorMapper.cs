/*
 * Translates raw integer status codes from the FenraTix controller, both DMC_ERROR values and
 * negative app-level codes, into the shared MotionErrorCode enumeration with a single switch.
 * Several raw codes collapse onto one result, and any unlisted code falls to the discard arm, so
 * Map returns a value for every integer.
 */
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Enums;

namespace Plugin.Motion.FenraTix.Drivers;

/// <summary>
/// Example: Map(-2003) returns NotConnected, the same as -1 and 8, while Map(5) matches no arm and
/// returns UnknownDriverError.
/// </summary>
internal sealed class FenraTixErrorMapper : MotionErrorMapperBase
{
    /// <summary>
    /// Constant vendor name for this mapper; every call returns the same string.
    /// </summary>
    public override string Vendor => "FenraTix";

    /// <param name="rawCode">DMC_ERROR 编码或 App 层负值 SDK 码。</param>
    public override MotionErrorCode Map(int rawCode) => rawCode switch
    {
        0     => MotionErrorCode.Success,
        1     => MotionErrorCode.UnknownDriverError,
        2     => MotionErrorCode.ArgumentOutOfRange,
        3     => MotionErrorCode.CommTimeout,
        4     => MotionErrorCode.ServoDisabled,
        6     => MotionErrorCode.InvalidState,
        8     => MotionErrorCode.NotConnected,
        9     => MotionErrorCode.AxisNotConfigured,
        10    => MotionErrorCode.Internal,
        12    => MotionErrorCode.InternalProtocolError,
        14    => MotionErrorCode.InternalProtocolError,
        20    => MotionErrorCode.InvalidState,
        22    => MotionErrorCode.InvalidState,
        24    => MotionErrorCode.NotSupported,
        -1    => MotionErrorCode.NotConnected,
        // App 层自定义
        -2001 => MotionErrorCode.AxisNotConfigured,
        -2002 => MotionErrorCode.NotConnected,
        -2003 => MotionErrorCode.NotConnected,
        _     => MotionErrorCode.UnknownDriverError
    };
}
