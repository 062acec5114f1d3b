/*
 * Turns two supplied functions into an IEqualityComparer, so hashed collections can compare values
 * by custom rules.
 */
using System.Collections.Generic;
using System;

public class DelegateEqualityComparer<T0> : IEqualityComparer<T0>

{
    readonly Func<T0, T0, bool> _equals;
    readonly Func<T0, int> _getHashCode;
    /// <summary>
    /// Values that b calls equal must get equal hashes from x, or hashed lookups miss them.
    /// </summary>
    public DelegateEqualityComparer(Func<T0, T0, bool> b, Func<T0, int> x)
    {
        _equals = b;
        _getHashCode = x;
    }
    public bool Equals(T0 x, T0 y) { return _equals(x, y); }
    public int GetHashCode(T0 obj) { return _getHashCode(obj); }
}
