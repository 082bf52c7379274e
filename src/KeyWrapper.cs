/*
 * Makes a counting record comparable by its integer Value alone, so instances with equal Value but
 * different Counts compare equal and hash alike.
 */
using System;
using System.Collections.Generic;

public class KeyWrapper : IEquatable<KeyWrapper>
{
    public Dictionary<string, int> Counts = new Dictionary<string, int>();

    /// <summary>
    /// Changing Value while an instance is a hash key strands it under its old hash.
    /// </summary>
    public int Value { get; set; }

    public override bool Equals(object obj) => Equals(obj as KeyWrapper);

    public bool Equals(KeyWrapper other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // The exact type check keeps a subclass instance from ever equalling a base instance.
        if (GetType() != other.GetType())
            return false;
        return Value == other.Value;
    }

    public static bool operator ==(KeyWrapper a, KeyWrapper b)
    {
        if (a is null)
            return b is null;
        return a.Equals(b);
    }

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();

    public static bool operator !=(KeyWrapper a, KeyWrapper b) => !(a == b);
}
