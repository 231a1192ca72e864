/*
 * Wraps a single float as a stat value, which Unity serializes through its private field. The
 * operators mix it with plain floats on either side and always return new values. Set and the
 * Clamp methods change the struct in place. Localized hands the value to StatScalarMath for a
 * scaled integer form.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public struct StatScalar
{
    public static StatScalar zero = new StatScalar(0);
    [SerializeField]
    private float val;
    public float Val { get { return val; } }
    /// <summary>
    /// Casts toward zero, so 2.9 gives 2 and -2.9 gives -2.
    /// </summary>
    public int ValI { get { return (int)val; } }

    public StatScalar(float f)
    {
        val = f;
    }

    /// <summary>
    /// Mutates in place, so calling it on a copy, such as a value read from a property, changes
    /// only the copy.
    /// </summary>
    public void Set(float rhs)
    {
        this.val = rhs;
    }
    public void Set(StatScalar rhs)
    {
        this.val = rhs.val;
    }

    /// <summary>
    /// Converts through the shared coefficient in StatScalarMath, so the result depends on the last
    /// SetLocalAdjust call.
    /// </summary>
    public StatScalarLocal Localized { get { return StatScalarMath.LocalizeStatScalar(this); } }

    public void Clamp(float min, float max)
    {
        // min is applied first and max second, so if min exceeds max the result is max: with min
        // 5, max 3 and value 4, it ends at 3.
        if (this < min) val = min;
        if (this > max) val = max;
    }
    public void Clamp(StatScalar min, StatScalar max)
    {
        if (this < min) val = min.val;
        if (this > max) val = max.val;
    }

    public StatScalar Clamped(StatScalar min, StatScalar max)
    {
        // Unlike Clamp, this returns min without checking max, so with min 5, max 3 and value 4 it
        // gives 5.
        if (this < min) return min;
        if (this > max) return max;
        return this;
    }
    public void ClampMin(StatScalar min)
    {
        if (this < min)
            this.val = min.val;
    }
    public void ClampMax(StatScalar max)
    {
        if (this > max)
            this.val = max.val;
    }

    public StatScalar ClampedMin(StatScalar min)
    {
        // Returns a new value and leaves this one unchanged, unlike ClampMin.
        return new StatScalar(this < min ? min.val : this.val);
    }
    public StatScalar ClampedMax(StatScalar max)
    {
        return new StatScalar(this > max ? max.val : this.val);
    }

    public static StatScalar operator +(StatScalar lhs, StatScalar rhs)
    {
        return new StatScalar(lhs.val + rhs.val);
    }
    public static StatScalar operator -(StatScalar lhs, StatScalar rhs)
    {
        return new StatScalar(lhs.val - rhs.val);
    }
    public static StatScalar operator *(StatScalar lhs, StatScalar rhs)
    {
        return new StatScalar(lhs.val * rhs.val);
    }
    public static StatScalar operator /(StatScalar lhs, StatScalar rhs)
    {
        // Float division: dividing by zero gives infinity or NaN, not an exception.
        return new StatScalar(lhs.val / rhs.val);
    }

    public static bool operator <(StatScalar lhs, StatScalar rhs)
    {
        return lhs.val < rhs.val;
    }
    public static bool operator >(StatScalar lhs, StatScalar rhs)
    {
        return lhs.val > rhs.val;
    }
    public static bool operator <=(StatScalar lhs, StatScalar rhs)
    {
        return lhs.val <= rhs.val;
    }
    public static bool operator >=(StatScalar lhs, StatScalar rhs)
    {
        return lhs.val >= rhs.val;
    }

    /// <summary>
    /// The float overloads mirror the StatScalar ones, so s + 1.5f and 1.5f + s both yield a
    /// StatScalar.
    /// </summary>
    public static StatScalar operator +(StatScalar lhs, float rhs)
    {
        return new StatScalar(lhs.val + rhs);
    }
    public static StatScalar operator -(StatScalar lhs, float rhs)
    {
        return new StatScalar(lhs.val - rhs);
    }
    public static StatScalar operator *(StatScalar lhs, float rhs)
    {
        return new StatScalar(lhs.val * rhs);
    }
    public static StatScalar operator /(StatScalar lhs, float rhs)
    {
        return new StatScalar(lhs.val / rhs);
    }

    public static StatScalar operator +(float lhs, StatScalar rhs)
    {
        return new StatScalar(lhs + rhs.val);
    }
    public static StatScalar operator -(float lhs, StatScalar rhs)
    {
        return new StatScalar(lhs - rhs.val);
    }
    public static StatScalar operator *(float lhs, StatScalar rhs)
    {
        return new StatScalar(lhs * rhs.val);
    }
    public static StatScalar operator /(float lhs, StatScalar rhs)
    {
        return new StatScalar(lhs / rhs.val);
    }

    /// <summary>
    /// Comparisons against floats read val directly, and Clamp(float, float) relies on them.
    /// </summary>
    public static bool operator <(StatScalar lhs, float rhs)
    {
        return lhs.val < rhs;
    }
    public static bool operator >(StatScalar lhs, float rhs)
    {
        return lhs.val > rhs;
    }
    public static bool operator <=(StatScalar lhs, float rhs)
    {
        return lhs.val <= rhs;
    }
    public static bool operator >=(StatScalar lhs, float rhs)
    {
        return lhs.val >= rhs;
    }

    public static bool operator <(float lhs, StatScalar rhs)
    {
        return lhs < rhs.val;
    }
    public static bool operator >(float lhs, StatScalar rhs)
    {
        return lhs > rhs.val;
    }
    public static bool operator <=(float lhs, StatScalar rhs)
    {
        return lhs <= rhs.val;
    }
    public static bool operator >=(float lhs, StatScalar rhs)
    {
        return lhs >= rhs.val;
    }

    public override string ToString()
    {
        return val.ToString();
    }

    public override bool Equals(object obj)
    {
        if (!(obj is StatScalar))
            return false;
        StatScalar ss = (StatScalar)obj;
        // Uses exact float equality, matching ==, so a NaN value never equals itself.
        return this.val == ss.val;
    }

    public override int GetHashCode()
    {
        return this.val.GetHashCode();
    }

    public static bool operator !=(StatScalar lhs, StatScalar rhs)
    {
        return lhs.val != rhs.val;
    }
    public static bool operator ==(StatScalar lhs, StatScalar rhs)
    {
        return lhs.val == rhs.val;
    }
}
