using System;
using Rewired;

internal class InputDeviceKey
{
	public string Label;
	public readonly InputDeviceKey.DeviceInfo Details;
	public readonly ControllerState Bindings;
	public string DeviceName;
	public string InstanceId;
	public string ProductTag;
	public string Signature;
	public string HardwareId;
	public string ManufacturerName;
	public string ProductName;
	public bool IsConnected;
	public bool IsCustom;
	public string Description;
	public string KeyLayout;
	public string LayoutName;
	public int VendorId;
	public int ProductId;
	public string Manufacturer;
	public string SerialNumber;
	public string FriendlyName;
	public PidVid DeviceIdentifier;
	public Guid HashGuid;

	public InputDeviceKey()
	{
		// Details and Bindings are readonly, so they are created once here and never replaced.
		Details = new InputDeviceKey.DeviceInfo();
		Bindings = new ControllerState();
	}

	public void BuildIdentifiers()
	{
		// Casting to ushort keeps only the low 16 bits, so an id above 65535 or a negative id
		// wraps instead of failing. Call this after the ids and HardwareId are set, since it only
		// snapshots the current values.
		DeviceIdentifier = new PidVid((ushort)ProductId, (ushort)VendorId);
		// The key is hashed from HardwareId alone, so two devices sharing a hardware id get the
		// same HashGuid.
		HashGuid = Rewired.Utils.MiscTools.CreateGuidHashSHA1(HardwareId);
	}

	// Compares whether or not two devices match
	public bool IsSameAs(InputDeviceKey c)
	{
		if (c == null)
			return false;
		if (this.VendorId != c.VendorId)
			return false;
		if (this.ProductId != c.ProductId)
			return false;
		if (this.SerialNumber != c.SerialNumber)
			return false;
		if (this.IsCustom != c.IsCustom)
			return false;
		if (this.HardwareId != c.HardwareId)
			return false;

		return true;
	}

	public class DeviceInfo
	{
		public string Vendor;
		public string Model;
		public string Revision;
		public string Serial;
		public string Firmware;
		public string Platform;
		public string Locale;
		public string Region;
		public string Edition;
	}
}

internal abstract class KeyBindingBase
{
	public readonly int KeyCode;
	protected int ModifierState;
	protected bool HeldState;

	public int ModifierKeys { get { return ModifierState; } }
	public bool IsHeld { get { return HeldState; } }

	public KeyBindingBase(int keyCode)
	{
		this.KeyCode = keyCode;
	}
}
