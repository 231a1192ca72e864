/*
 * Wraps one int as a stat value. Clamping comes in two forms: in-place methods that change the
 * variable they are called on, and "-ed" methods that return a new value and leave the original
 * alone. Arithmetic and comparison operators work between two values or with a plain int on either
 * side. Equality compares only the wrapped int. As with any struct, an in-place call on a copy,
 * such as a property's return value, changes only that temporary copy.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Integer counterpart of StatScalar, produced by StatScalar.Localized.
/// </summary>
[System.Serializable]
public struct StatScalarLocal
{
    /// <summary>
    /// SerializeField lets Unity store this private field, while outside code can read it only
    /// through Val.
    /// </summary>
    [SerializeField]
    private int val;
    public int Val { get { return val; } }

    /// <summary>
    /// f is stored unchanged with no range check, so negative values and zero are allowed.
    /// </summary>
    public StatScalarLocal(int f)
    {
        val = f;
    }

    public void Set(int rhs)
    {
        this.val = rhs;
    }

    /// <summary>
    /// min is checked before max, so if min exceeds max the result is max.
    /// </summary>
    public void Clamp(int min, int max)
    {
        // With val 12, Clamp(0, 10) leaves 10. With min 5, max 3 and val 1, val first becomes 5
        // and then 3.
        if (this < min) val = min;
        if (this > max) val = max;
    }
    public void Clamp(StatScalarLocal min, StatScalarLocal max)
    {
        if (this < min) val = min.val;
        if (this > max) val = max.val;
    }

    /// <summary>
    /// Returns a copy and leaves this value unchanged, unlike Clamp.
    /// </summary>
    public StatScalarLocal Clamped(StatScalarLocal min, StatScalarLocal max)
    {
        if (this < min) return min;
        if (this > max) return max;
        return this;
    }
    /// <summary>
    /// A value equal to min is kept, because only a strictly smaller one is raised.
    /// </summary>
    public void ClampMin(StatScalarLocal min)
    {
        if (this < min)
            this.val = min.val;
    }
    public void ClampMax(StatScalarLocal max)
    {
        if (this > max)
            this.val = max.val;
    }

    /// <summary>
    /// With val 3 and min 5, this returns a new value of 5 and leaves this one at 3.
    /// </summary>
    public StatScalarLocal ClampedMin(StatScalarLocal min)
    {
        return new StatScalarLocal(this < min ? min.val : this.val);
    }
    public StatScalarLocal ClampedMax(StatScalarLocal max)
    {
        return new StatScalarLocal(this > max ? max.val : this.val);
    }

    /// <summary>
    /// Addition and subtraction are unchecked too, so adding 1 to int.MaxValue wraps to
    /// int.MinValue.
    /// </summary>
    public static StatScalarLocal operator +(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs.val + rhs.val);
    }
    public static StatScalarLocal operator -(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs.val - rhs.val);
    }
    /// <summary>
    /// C# arithmetic is unchecked by default, so an overflowing product wraps around instead of
    /// throwing.
    /// </summary>
    public static StatScalarLocal operator *(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs.val * rhs.val);
    }
    /// <summary>
    /// Integer division truncates toward zero, so 7/2 gives 3 and -7/2 gives -3. A zero divisor
    /// throws DivideByZeroException.
    /// </summary>
    public static StatScalarLocal operator /(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs.val / rhs.val);
    }

    public static bool operator <(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return lhs.val < rhs.val;
    }
    public static bool operator >(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return lhs.val > rhs.val;
    }
    public static bool operator <=(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return lhs.val <= rhs.val;
    }
    public static bool operator >=(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return lhs.val >= rhs.val;
    }

    /// <summary>
    /// These int overloads let a plain integer appear on either side, as in stat + 2 or 5 - stat.
    /// </summary>
    public static StatScalarLocal operator +(StatScalarLocal lhs, int rhs)
    {
        return new StatScalarLocal(lhs.val + rhs);
    }
    public static StatScalarLocal operator -(StatScalarLocal lhs, int rhs)
    {
        return new StatScalarLocal(lhs.val - rhs);
    }
    public static StatScalarLocal operator *(StatScalarLocal lhs, int rhs)
    {
        return new StatScalarLocal(lhs.val * rhs);
    }
    /// <summary>
    /// Follows the same truncation and zero-divisor rule as the other division operators.
    /// </summary>
    public static StatScalarLocal operator /(StatScalarLocal lhs, int rhs)
    {
        return new StatScalarLocal(lhs.val / rhs);
    }

    public static StatScalarLocal operator +(int lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs + rhs.val);
    }
    public static StatScalarLocal operator -(int lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs - rhs.val);
    }
    public static StatScalarLocal operator *(int lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs * rhs.val);
    }
    /// <summary>
    /// 7 divided by a value of 2 gives 3, and a value of 0 throws, as in the other divisions.
    /// </summary>
    public static StatScalarLocal operator /(int lhs, StatScalarLocal rhs)
    {
        return new StatScalarLocal(lhs / rhs.val);
    }

    /// <summary>
    /// Each comparison tests val directly against the int, with no conversion.
    /// </summary>
    public static bool operator <(StatScalarLocal lhs, int rhs)
    {
        return lhs.val < rhs;
    }
    public static bool operator >(StatScalarLocal lhs, int rhs)
    {
        return lhs.val > rhs;
    }
    public static bool operator <=(StatScalarLocal lhs, int rhs)
    {
        return lhs.val <= rhs;
    }
    public static bool operator >=(StatScalarLocal lhs, int rhs)
    {
        return lhs.val >= rhs;
    }

    public static bool operator <(int lhs, StatScalarLocal rhs)
    {
        return lhs < rhs.val;
    }
    public static bool operator >(int lhs, StatScalarLocal rhs)
    {
        return lhs > rhs.val;
    }
    public static bool operator <=(int lhs, StatScalarLocal rhs)
    {
        return lhs <= rhs.val;
    }
    public static bool operator >=(int lhs, StatScalarLocal rhs)
    {
        return lhs >= rhs.val;
    }

    /// <summary>
    /// Returns true only for a boxed StatScalarLocal holding the same val. A boxed int or a
    /// StatScalar holding the same number returns false.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!(obj is StatScalarLocal))
            return false;
        StatScalarLocal ss = (StatScalarLocal)obj;
        return this.val == ss.val;
    }

    /// <summary>
    /// The hash comes from val alone, so values that Equals treats as equal hash the same.
    /// </summary>
    public override int GetHashCode()
    {
        return this.val.GetHashCode();
    }

    /// <summary>
    /// Equality goes through Equals, which compares only val.
    /// </summary>
    public static bool operator ==(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return lhs.Equals(rhs);
    }

    public static bool operator !=(StatScalarLocal lhs, StatScalarLocal rhs)
    {
        return !lhs.Equals(rhs);
    }

    /// <summary>
    /// Prints only the integer, so a value of -3 prints as -3.
    /// </summary>
    public override string ToString()
    {
        return val.ToString();
    }

}
