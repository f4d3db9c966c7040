/*
 * Declares the ForceFeedback.framework entry points and the blittable structs they exchange. A
 * device reference comes from FFCreateDevice for an IOKit service. Effects are created on it from
 * an EffectParams whose data points at a ForceData and whose type is the ConstantForce UUID.
 * Effect and device references are given back through FFDeviceReleaseEffect and FFReleaseDevice.
 * The structs mirror the C layouts field for field, so their field order and widths must stay as
 * they are.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// ForceFeedback.framework calls. Results are HRESULT values: 0 is success, negative values are
/// errors.
/// </summary>
internal static class NativeFfApi {
	private const string FFDLL = "/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback";

	[DllImport(FFDLL)]
	public static extern FfResult FFIsForceFeedback(uint service);
	/// <summary>
	/// On success the framework writes the new device reference into deviceReference; the later
	/// device calls take that reference.
	/// </summary>
	[DllImport(FFDLL)]
	public static extern FfResult FFCreateDevice(uint service, ref IntPtr deviceReference);
	[DllImport(FFDLL)]
	public static extern StatusCode FFReleaseDevice(IntPtr deviceReference);
	[DllImport(FFDLL)]
	public static extern FfResult FFDeviceGetForceFeedbackCapabilities(IntPtr deviceReference, out DeviceCapabilities capabilities);
	/// <summary>
	/// escape points to an FFEFFESCAPE (HidOutputReport).
	/// </summary>
	[DllImport(FFDLL)]
	public static extern FfResult FFDeviceEscape(IntPtr deviceReference, IntPtr escape);
	/// <summary>
	/// EffectParams goes by reference, so the framework reads it through a pointer. The buffers its
	/// pointer fields name must stay valid for the whole call.
	/// </summary>
	[DllImport(FFDLL)]
	public static extern FfResult FFDeviceCreateEffect(IntPtr deviceReference, IntPtr effectType, ref EffectParams effect, ref IntPtr effectReference);
	[DllImport(FFDLL)]
	public static extern StatusCode FFDeviceReleaseEffect(IntPtr deviceReference, IntPtr effectReference);
	[DllImport(FFDLL)]
	public static extern StatusCode FFEffectDownload(IntPtr effectReference);
	[DllImport(FFDLL)]
	public static extern StatusCode FFEffectStart(IntPtr effectReference, uint iterations, StartFlags flags);
	[DllImport(FFDLL)]
	public static extern StatusCode FFEffectStop(IntPtr effectReference);
	[DllImport(FFDLL)]
	public static extern StatusCode FFEffectUnload(IntPtr effectReference);
}

internal enum FfResult : int {
	/// <summary>
	/// Only success is named; any other result arrives as its raw integer value, negative for
	/// errors.
	/// </summary>
	Ok = 0,
}

[Flags]
internal enum StartFlags : uint {
	None = 0u,
}

/// <summary>
/// Effect type ids are CFUUIDs.
/// </summary>
internal static class EffectKind {
	/// <summary>
	/// kFFEffectType_ConstantForce_ID: E559C460-C5CD-11D6-8A1C-00039353BD00.
	/// </summary>
	public static IntPtr ConstantForce { get { return CoreFoundationNative.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 0xE5, 0x59, 0xC4, 0x60, 0xC5, 0xCD, 0x11, 0xD6, 0x8A, 0x1C, 0x00, 0x03, 0x93, 0x53, 0xBD, 0x00); } }
}

/// <summary>
/// FFCAPABILITIES. numFfAxes is the number of force-feedback axes (motors).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct DeviceCapabilities {
	public uint ffSpecVer;
	public uint supportedEffects;
	public uint emulatedEffects;
	public uint subType;
	public uint numFfAxes;
	/// <summary>
	/// An inline 32-byte array, which keeps the struct blittable and is why the struct is declared
	/// unsafe.
	/// </summary>
	public fixed byte ffAxes[32];
	public uint storageCapacity;
	public uint playbackCapacity;
	public uint firmwareVer;
	public uint hardwareVer;
	public uint driverVer;
}

/// <summary>
/// FFEFFECT; data points to the type-specific parameters (ForceData for a constant force).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct EffectParams {
	public uint size;
	public uint flags;
	public uint duration;
	public uint samplePeriod;
	public uint gain;
	public uint triggerButton;
	public uint triggerRepeatInterval;
	public uint axisCount;
	/// <summary>
	/// Pointer fields take the native width. In a 64-bit process axisCount sits at offset 28 and
	/// axes at 32, dataSize at 56, data at 64 after four bytes of padding, and startDelay at 72.
	/// </summary>
	public IntPtr axes;
	public IntPtr directions;
	public IntPtr envelope;
	public uint dataSize;
	public IntPtr data;
	public uint startDelay;
}

/// <summary>
/// FFCONSTANTFORCE.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ForceData {
	public int magnitude;
}

/// <summary>
/// FFEFFESCAPE.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct HidOutputReport {
	public uint dwSize;
	public uint dwCommand;
	public IntPtr lpvInBuffer;
	public uint cbInBuffer;
	public IntPtr lpvOutBuffer;
	public uint cbOutBuffer;
}
