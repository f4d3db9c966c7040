using System;
using Rewired;

internal class InputDeviceKey
{
	public string InputSysPath;
	public readonly InputDeviceKey.DeviceInfo Details;
	public readonly ControllerState ForceFeedback;
	public string SysPath;
	public string SysName;
	public string SysNum;
	public string Signature;
	public string DevNode;
	public string DevType;
	public string ProductName;
	public bool IsInitialized;
	public bool IsBluetooth;
	public string BusType;
	public string BluetoothAddress;
	public string Version;
	public int VendorId;
	public int ProductId;
	public string Manufacturer;
	public string UsbProduct;
	public string SerialNumber;
	public PidVid DeviceIdentifier;
	public Guid HashGuid;

	public InputDeviceKey()
	{
		// Details and ForceFeedback are readonly, so they are created once here and never replaced.
		Details = new InputDeviceKey.DeviceInfo();
		ForceFeedback = new ControllerState();
	}

	public void BuildIdentifiers()
	{
		// Casting to ushort keeps only the low 16 bits, so an id above 65535 or a negative id
		// wraps instead of failing. Call this after the ids and DevNode are set, since it only
		// snapshots the current values.
		DeviceIdentifier = new PidVid((ushort)ProductId, (ushort)VendorId);
		// The key is hashed from DevNode alone, so two devices sharing a device node get the
		// same HashGuid.
		HashGuid = Rewired.Utils.MiscTools.CreateGuidHashSHA1(DevNode);
	}

	// Compares whether or not two devices match
	public bool IsSameAs(InputDeviceKey other)
	{
		if (other == null)
			return false;
		if (this.VendorId != other.VendorId)
			return false;
		if (this.ProductId != other.ProductId)
			return false;
		if (this.UsbProduct != other.UsbProduct)
			return false;
		if (this.IsBluetooth != other.IsBluetooth)
			return false;
		if (this.DevNode != other.DevNode)
			return false;

		return true;
	}

	public class DeviceInfo
	{
		public string CapsAbs;
		public string CapsEv;
		public string CapsFf;
		public string CapsKey;
		public string CapsLed;
		public string CapsMsc;
		public string CapsRel;
		public string CapsSnd;
		public string CapsSw;
	}
}

internal abstract class KeyBindingBase
{
	public readonly int KeyCode;
	protected int rawValue;
	protected bool wasActive;

	public int RawValue { get { return rawValue; } }
	public bool WasActive { get { return wasActive; } }

	public KeyBindingBase(int keyCode)
	{
		this.KeyCode = keyCode;
	}
}
