/*
 * Wraps a property dictionary describing one HID element and builds a tree of such elements from
 * nested "Elements" lists. The constructor reads the usage, the element reference and the report
 * size, then asks HidUsageFilter whether the reported Min/Max should be replaced by a computed
 * range. MinValue and MaxValue then serve either the dictionary values or the computed ones.
 * ToUnsigned follows the same decision to map negative raw values into the unsigned span.
 * DescribeTree and ToString dump the element and its descendants as text, and CompareUsage orders
 * elements by usage page, then usage id.
 */
using System;
using System.Collections.Generic;

internal sealed class HidElement
{
	public const string ElementRefKey = "ElementRefPtr";

	private Dictionary<string, object> elementProperties;

	private HidUsage usage;

	private List<HidElement> children;

	private IntPtr elementRef;

	/// <summary>
	/// Set only when the usage is on the explicit-range list; after an override exactly one of this
	/// and isSpecialRange is true, and both stay false when the dictionary range is kept.
	/// </summary>
	private readonly bool hasExplicitRange;

	private readonly bool isSpecialRange;

	private long rangeMin;

	private long rangeMax;

	private bool useUnsignedConversion;

	/// <summary>
	/// Two to the power of the report size for sizes 1 to 31, for example 256 for an 8-bit report;
	/// it stays 0 for other sizes.
	/// </summary>
	private int unsignedMax;

	private uint reportSize;

	public string Description
	{
		get { return usage.DisplayText; }
	}

	public uint Cookie
	{
		get
		{
			// Elements without an "ElementCookie" entry report 0.
			if (!elementProperties.ContainsKey("ElementCookie")) { return 0U; }
			return (uint)elementProperties["ElementCookie"];
		}
	}

	public HidUsage Usage { get { return usage; } }

	public List<HidElement> Children { get { return children; } }

	public string Name { get { return (string)elementProperties["Name"]; } }

	public bool HasNullState
	{
		get { return (bool)elementProperties["HasNullState"]; }
	}

	public bool HasPreferredState
	{
		get { return (bool)elementProperties["HasPreferredState"]; }
	}

	public bool IsArray
	{
		get { return (bool)elementProperties["IsArray"]; }
	}

	public bool IsRelative
	{
		get { return (bool)elementProperties["IsRelative"]; }
	}

	public bool IsWrapping
	{
		get { return (bool)elementProperties["IsWrapping"]; }
	}

	public long MaxValue
	{
		// Reads the dictionary until an override has happened; ComputeRange depends on this
		// because it runs before either flag is set.
		get { return (!hasExplicitRange && !isSpecialRange) ? ((long)elementProperties["Max"]) : rangeMax; }
	}

	public long MinValue
	{
		get { return (!hasExplicitRange && !isSpecialRange) ? ((long)elementProperties["Min"]) : rangeMin; }
	}

	public uint ReportSize
	{
		get { return (uint)elementProperties["ReportSize"]; }
	}

	public IntPtr ElementRef
	{
		get { return elementRef; }
	}

	public bool HasExplicitRange { get { return hasExplicitRange; } }

	public bool IsSpecialRange { get { return isSpecialRange; } }

	public HidElement(Dictionary<string, object> properties)
	{
		elementProperties = properties;
		uint usagePage = Rewired.Utils.CollectionTools.GetDictionaryValueSafe<uint>(elementProperties, "UsagePage");
		uint usageId = Rewired.Utils.CollectionTools.GetDictionaryValueSafe<uint>(elementProperties, "Usage");
		usage = new HidUsage((ushort)usagePage, (ushort)usageId);
		// The element reference is optional; without it ElementRef stays IntPtr.Zero.
		if (properties.ContainsKey(ElementRefKey))
		{
			elementRef = (IntPtr)properties[ElementRefKey];
		}
		if (elementProperties.ContainsKey("Elements"))
		{
			List<object> list = (List<object>)elementProperties["Elements"];
			// Recursion: each child dictionary becomes a HidElement, which in turn builds its own
			// children.
			children = FromDictionaries(list);
		}
		else
		{
			children = new List<HidElement>();
		}
		// Caches the bit size so that CheckSpecialRange, called next, can test it.
		reportSize = ReportSize;
		if (reportSize > 0 && reportSize < 32)
		{
			unsignedMax = 1 << (int)reportSize;
		}
		bool special;
		if (!ShouldOverrideRange((ushort)usagePage, (ushort)usageId, out special))
		{
			return;
		}
		// Must run before the flags below are set, so that MinValue and MaxValue inside
		// ComputeRange still return the dictionary values.
		ComputeRange();
		isSpecialRange = special;
		if (!isSpecialRange)
		{
			hasExplicitRange = true;
		}
	}

	public static List<HidElement> FromDictionaries(List<object> dictionaries)
	{
		List<HidElement> list = new List<HidElement>();
		for (int i = 0; i < dictionaries.Count; i++)
		{
			Dictionary<string, object> properties = (Dictionary<string, object>)dictionaries[i];
			HidElement item = new HidElement(properties);
			list.Add(item);
		}
		return list;
	}

	public Dictionary<string, object> Properties
	{
		get { return elementProperties; }
	}

	public string PassThrough(string value) { return value; }

	public int ToUnsigned(int value)
	{
		// Only elements whose reported range was replaced by ComputeRange convert; for an 8-bit
		// report, -1 becomes -1 + 256 = 255. When unsignedMax is 0, the value is returned
		// unchanged.
		if (useUnsignedConversion)
		{
			if (value < 0)
			{
				value += unsignedMax;
			}
		}
		return value;
	}

	public string DescribeTree(string label, string indent)
	{
		string text = label + ":\n" + indent + "DDHidElement:\n" + indent + "usagePage = " + Usage.UsagePage + "\n" + indent + "usage = " + Usage.UsageName + "\n" + indent + "cookie = " + Cookie + "\n" + indent + "name = " + Name + "\n" + indent + "hasNullState = " + HasNullState + "\n" + indent + "hasPreferredState = " + HasPreferredState + "\n" + indent + "isArray = " + IsArray + "\n" + indent + "isRelative = " + IsRelative + "\n" + indent + "isWrapping = " + IsWrapping + "\n" + indent + "maxValue = " + MaxValue + "\n" + indent + "minValue = " + MinValue + "\n" + indent + "elementRef = " + ElementRef + "\n" + indent + "bitSize = " + ReportSize + "\n" + indent + "unsignedMax = " + unsignedMax + "\n";
		int childIndex = 0;
		foreach (HidElement child in children)
		{
			// Each level adds four spaces of indent and labels children by their position,
			// starting at 0.
			text = text + child.DescribeTree(indent + "Child element [" + childIndex + "]", indent + "    ");
			childIndex++;
		}
		return text;
	}

	public override string ToString()
	{
		string text = "";
		text = text + "DDHidElement:\nusagePage = " + Usage.UsagePage + "\nusage = " + Usage.UsageName + "\ncookie = " + Cookie + "\nname = " + Name + "\nhasNullState = " + HasNullState + "\nhasPreferredState = " + HasPreferredState + "\nisArray = " + IsArray + "\nisRelative = " + IsRelative + "\nisWrapping = " + IsWrapping + "\nmaxValue = " + MaxValue + "\nminValue = " + MinValue + "\nelementRef = " + ElementRef + "\nbitSize = " + ReportSize + "\nunsignedMax = " + unsignedMax + "\n";
		foreach (HidElement child in children)
		{
			// Children follow their parent in flat order, separated by a blank line and not
			// indented.
			text += "\n";
			text += child.ToString();
		}
		return text;
	}

	private bool ShouldOverrideRange(ushort usagePage, ushort usageId, out bool isSpecial)
	{
		isSpecial = false;
		// Explicit-range usages always override with isSpecial false; all other usages override
		// only if CheckSpecialRange accepts them.
		if (!HidUsageFilter.IsExplicitRangeUsage(usagePage, usageId))
		{
			return CheckSpecialRange(usagePage, usageId, out isSpecial);
		}
		return true;
	}

	private bool CheckSpecialRange(ushort usagePage, ushort usageId, out bool isSpecial)
	{
		isSpecial = false;
		// One-bit or sizeless reports never get a special range.
		if (reportSize <= 1)
		{
			return false;
		}
		isSpecial = HidUsageFilter.IsSpecialRangeUsage(Usage.UsagePage, Usage.UsageId);
		return isSpecial;
	}

	private void ComputeRange()
	{
		// A range that is inverted or spans fewer than 2 steps, such as Min 0 and Max 1, is
		// treated as unusable and replaced.
		if (MinValue > MaxValue || MaxValue - MinValue < 2)
		{
			if (ReportSize > 1 && ReportSize < 32)
			{
				// For ReportSize 8 this gives 0 to 255; sizes outside 2 to 31 fall back to 0 to
				// 65535.
				int span = 1 << (int)ReportSize;
				rangeMin = 0L;
				rangeMax = span - 1;
			}
			else
			{
				rangeMin = 0L;
				rangeMax = 65535L;
			}
			useUnsignedConversion = true;
			return;
		}
		rangeMin = MinValue;
		rangeMax = MaxValue;
	}

	public static int CompareUsage(HidElement a, HidElement b)
	{
		// Orders by usage page first and by usage id only on ties, returning -1, 0 or 1 as a
		// Comparison<HidElement> expects.
		uint usagePage = a.Usage.UsagePage;
		uint usageId = a.Usage.UsageId;
		uint usagePage2 = b.Usage.UsagePage;
		uint usageId2 = b.Usage.UsageId;
		if (usagePage < usagePage2)
		{
			return -1;
		}
		if (usagePage > usagePage2)
		{
			return 1;
		}
		if (usageId < usageId2)
		{
			return -1;
		}
		if (usageId > usageId2)
		{
			return 1;
		}
		return 0;
	}
}
