/// <summary>
/// Wraps a 32-bit unsigned cookie in a value type that can be built from a uint or a native
/// pointer, is compared and hashed by that number alone, and converts implicitly to and from uint.
/// </summary>
internal struct ElementCookie {
    private uint cookie;
    public uint Value {
        get {
            return cookie;
        }
    }
    public ElementCookie(uint cookieUInt) {
        cookie = cookieUInt;
    }
    /// <summary>
    /// A zero pointer yields cookie 0; otherwise the pointer's value must fit in Int32, since
    /// ToInt32 throws on a 64-bit process when it does not.
    /// </summary>
    public ElementCookie(System.IntPtr cookie_ptr) {
        if (cookie_ptr == System.IntPtr.Zero) {
            cookie = 0;
            return;
        }
        cookie = (uint)cookie_ptr.ToInt32();
    }
    public override string ToString() {
        return cookie.ToString();
    }
    public override bool Equals(object obj) {
        if ((!(obj is ElementCookie))) {
            return false;
        }
        return (cookie == ((ElementCookie)(obj)).cookie);
    }
    public override int GetHashCode() {
        return cookie.GetHashCode();
    }
    /// <summary>
    /// Gives the same result as Equals: two cookies are equal when their raw numbers match.
    /// </summary>
    public static bool operator ==(ElementCookie a, ElementCookie b) {
        if ((object.ReferenceEquals(null, a))) {
            if ((object.ReferenceEquals(null, b))) {
                return true;
            }
            return false;
        }
        return (a.cookie == b.cookie);
    }
    public static bool operator !=(ElementCookie a, ElementCookie b) {
        return !(a == b);
    }
    public static implicit operator uint(ElementCookie cookie) {
        return cookie.cookie;
    }
    public static implicit operator ElementCookie(uint cookie) {
        return new ElementCookie(cookie);
    }
}
