/*
 * Reads typed values out of Core Foundation dictionaries, numbers, booleans, strings and arrays,
 * all passed as raw handles, and turns them into managed values. Each Add method first checks that
 * the key is present. It then calls the matching Get method with throwIfMissing set and stores the
 * result in a managed dictionary under the given name, or stores a zero or empty default when
 * asked. The Get methods look the key up and throw when it has no value. NumberAsUInt32,
 * NumberAsInt64, BooleanValue and StringValue instead check the Core Foundation type ID and fall
 * back to a default on a zero handle or a mismatched type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal static class CoreFoundationValues {
    /// <summary>
    /// Binds CFBooleanGetValue straight from the CoreFoundation framework; the I1 return
    /// marshalling reads its one-byte Boolean result as a managed bool.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool CFBooleanGetValue(nint boolean);
    /// <summary>
    /// Adds the unsigned 32-bit number stored under key to values as name; because Dictionary.Add
    /// is used, a name already present in values throws ArgumentException, so each name can be
    /// added only once.
    /// </summary>
    public static void AddUInt(
        Dictionary<string, object> values,
         nint dictionary,
         string name,
         CfString key,
         bool addDefaultIfMissing = false
         )
    {
        // A null values or key, an empty name, a zero dictionary handle or a CfString whose handle
        // is zero all raise ArgumentNullException without a parameter name; the same guard opens
        // every Add and Get method.
        if (values == null || string.IsNullOrEmpty(name) || dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        if (CoreFoundationNative.CFDictionaryContainsKey(dictionary, (nint)key)) {
            values.Add(name, GetUInt32Value(dictionary, key, true));
        } else if (addDefaultIfMissing) {
            // The default is boxed as uint (0u), so code that unboxes the stored object as uint
            // works whether or not the key existed.
            values.Add(name, 0u);
        }
    }

    /// <summary>
    /// Same pattern as AddUInt, but the stored object is a long read through GetInt64Value, which
    /// accepts 4- or 8-byte numbers.
    /// </summary>
    public static void AddLong(
        Dictionary<string, object> values,
         nint dictionary,
         string name,
         CfString key,
         bool addDefaultIfMissing = false
         )
    {
        if (values == null || string.IsNullOrEmpty(name) || dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        if (CoreFoundationNative.CFDictionaryContainsKey(dictionary, (nint)key)) {
            values.Add(name, GetInt64Value(dictionary, key, true));
        } else if (addDefaultIfMissing) {
            values.Add(name, 0L);
        }
    }

    /// <summary>
    /// Same pattern, storing the CFBoolean's flag as a bool, with false as the default.
    /// </summary>
    public static void AddBool(
        Dictionary<string, object> values,
         nint dictionary,
         string name,
         CfString key,
         bool addDefaultIfMissing = false
         )
    {
        if (values == null || string.IsNullOrEmpty(name) || dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        if (CoreFoundationNative.CFDictionaryContainsKey(dictionary, (nint)key)) {
            values.Add(name, GetBoolValue(dictionary, key, true));
        } else if (addDefaultIfMissing) {
            values.Add(name, false);
        }
    }

    /// <summary>
    /// Same pattern, storing the value handle exactly as found in the dictionary, without
    /// conversion, with IntPtr.Zero as the default.
    /// </summary>
    public static void AddIntPtr(
        Dictionary<string, object> values,
         nint dictionary,
         string name,
         CfString key,
         bool addDefaultIfMissing = false
         )
    {
        if (values == null || string.IsNullOrEmpty(name) || dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        if (CoreFoundationNative.CFDictionaryContainsKey(dictionary, (nint)key)) {
            values.Add(name, GetPointerValue(dictionary, key, true));
        } else if (addDefaultIfMissing) {
            values.Add(name, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Same pattern, storing the converted string, with string.Empty as the default.
    /// </summary>
    public static void AddString(
        Dictionary<string, object> values,
         nint dictionary,
         string name,
         CfString key,
         bool addDefaultIfMissing = false
         )
    {
        if (values == null || string.IsNullOrEmpty(name) || dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        if (CoreFoundationNative.CFDictionaryContainsKey(dictionary, (nint)key)) {
            values.Add(name, GetStringValue(dictionary, key, true));
        } else if (addDefaultIfMissing) {
            values.Add(name, string.Empty);
        }
    }

    public static uint GetUInt32Value(
        nint dictionary,
         CfString key,
         bool throwIfMissing = true
         )
    {
        if (dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        nint value = CoreFoundationNative.
            CFDictionaryGetValue(dictionary, (nint)key);
        // A zero handle from the lookup means the key is absent; with throwIfMissing false the
        // zero handle goes on to the conversion as it is.
        if (value == IntPtr.Zero && throwIfMissing) {
            throw new Exception(
                "Dictionary key \"" + key.Text + "\" not found!"
                );
        }
        return CoreFoundationNative.NumberGetUInt32(value);
    }

    public static long GetInt64Value(
        nint dictionary,
         CfString key,
         bool throwIfMissing = true
         )
    {
        if (dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        nint value = CoreFoundationNative.
            CFDictionaryGetValue(dictionary, (nint)key);
        if (value == IntPtr.Zero && throwIfMissing) {
            throw new Exception(
                "Dictionary key \"" + key.Text + "\" not found!"
                );
        }
        // The read is chosen by the CFNumber's byte size: 8 bytes are read as Int64, and 4 bytes
        // are read as Int32 and widened, so a 4-byte -1 returns -1L; any other size, such as 2 or
        // 1, throws.
        long size = CoreFoundationNative.
            CFNumberGetByteSize(value);
        if (size == 8L) {
            return CoreFoundationNative.NumberGetInt64(value);
        }
        if (size == 4L) {
            return CoreFoundationNative.NumberGetInt32(value);
        }
        throw new Exception(
            "Unexpected number of bytes in CFNumber: " + size
            );
    }

    public static bool GetBoolValue(
        nint dictionary,
         CfString key,
         bool throwIfMissing = true
         )
    {
        if (dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        nint value = CoreFoundationNative.
            CFDictionaryGetValue(dictionary, (nint)key);
        if (value == IntPtr.Zero && throwIfMissing) {
            throw new Exception(
                "Dictionary key \"" + key.Text + "\" not found!"
                );
        }
        // Reads the flag from the CFBoolean; with throwIfMissing false and a
        // missing key this passes a zero handle.
        return CFBooleanGetValue(value);
    }

    public static string GetStringValue(
        nint dictionary,
         CfString key,
         bool throwIfMissing = true
         )
    {
        if (dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        nint value = CoreFoundationNative.
            CFDictionaryGetValue(dictionary, (nint)key);
        if (value == IntPtr.Zero && throwIfMissing) {
            throw new Exception(
                "Dictionary key \"" + key.Text + "\" not found!"
                );
        }
        // CfString.ToManagedString does the conversion from the CFString handle to a managed
        // string.
        return CfString.ToManagedString(value);
    }

    public static nint GetPointerValue(
        nint dictionary,
         CfString key,
         bool throwIfMissing = true
         )
    {
        if (dictionary == IntPtr.Zero || key == null || (nint)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }
        nint value = CoreFoundationNative.
            CFDictionaryGetValue(dictionary, (nint)key);
        if (value == IntPtr.Zero && throwIfMissing) {
            throw new Exception(
                "Dictionary key \"" + key.Text + "\" not found!"
                );
        }
        // Returns the raw handle unchanged; the caller decides what type of Core Foundation object
        // it is.
        return value;
    }

    public static uint NumberAsUInt32(
        nint number
        )
    {
        // Returns 0 for a zero handle or for any object whose type ID is not the CFNumber type ID,
        // so arbitrary handles such as array elements can be passed; both IDs are cast to int
        // before comparing.
        if (number == IntPtr.Zero || (int)CoreFoundationNative.CFGetTypeID(number) != (int)CoreFoundationNative.CFNumberGetTypeID()) {
            return 0u;
        }
        return CoreFoundationNative.NumberGetUInt32(number);
    }

    public static long NumberAsInt64(
        nint number
        )
    {
        if (number == IntPtr.Zero || (int)CoreFoundationNative.CFGetTypeID(number) != (int)CoreFoundationNative.CFNumberGetTypeID()) {
            return 0L;
        }
        // Unlike GetInt64Value, this reads the number as Int64 without checking its byte size.
        return CoreFoundationNative.NumberGetInt64(number);
    }

    public static bool BooleanValue(
        nint boolean
        )
    {
        // Same type-ID check against the CFBoolean type; anything else yields false.
        if (boolean == IntPtr.Zero || (int)CoreFoundationNative.CFGetTypeID(boolean) != (int)CoreFoundationNative.CFBooleanGetTypeID()) {
            return false;
        }
        return CFBooleanGetValue(boolean);
    }

    public static string StringValue(
        nint text
        )
    {
        // The type ID is compared with CfString.GetTypeID; non-strings and zero handles give
        // string.Empty rather than null.
        if (text == IntPtr.Zero || (int)CoreFoundationNative.
            CFGetTypeID(text) != CfString.GetTypeID()) {
            return string.Empty;
        }
        return CfString.ToManagedString(text);
    }

    public static nint[] ToHandleArray(
        nint array
        )
    {
        // A zero handle gives null rather than an empty array, so callers must check for null
        // before using the result.
        if (array == IntPtr.Zero) {
            return null;
        }
        // The element count is read once from CFArrayGetCount and cast to int; elements are then
        // copied by index from 0 to count-1 as raw handles, with no type check or conversion.
        nint[] handles =
        new nint[(int)CoreFoundationNative.CFArrayGetCount(array)];
        for (int i = 0; i < handles.Length; i++) {
            handles[i] = CoreFoundationNative.
                CFArrayGetValueAtIndex(array, i);
        }
        return handles;
    }
}
