/// <summary>
/// Names integer status results: 0, 1, and several hex values above int.MaxValue, which need
/// unchecked casts to be stored as negative values of the int underlying type.
/// </summary>
internal enum StatusCode : int
{
    Code0 = 0,
    Code1 = 1,
    Code8000FFFF = unchecked((int)0x8000FFFF),
    Code80000001 = unchecked((int)0x80000001),
    Code80000002 = unchecked((int)0x80000002),
    Code80000003 = unchecked((int)0x80000003),
    Code80000004 = unchecked((int)0x80000004),
    Code80000005 = unchecked((int)0x80000005),
    Code80000006 = unchecked((int)0x80000006),
    Code80000007 = unchecked((int)0x80000007),
    Code80000008 = unchecked((int)0x80000008),
    Code80000009 = unchecked((int)0x80000009),
}
