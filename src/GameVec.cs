/*
 * A two-float value type for game positions and directions, with arithmetic, distance, angle and
 * rotation helpers. Set, normalize, Rotate and Read change the struct in place, while normalized,
 * SetLength, RotatedCW and the operators return new values. It converts to and from Unity's
 * Vector2 only by explicit cast. It serializes either as two raw floats or, for positions and
 * velocities, as two 16-bit fixed-point values.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public struct GameVec
{
    public float x;
    public float y;

    public GameVec(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public void Set(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }
    public float magnitudeSqr { get { return x * x + y * y; } }

    public void normalize()
    {
        float mag = magnitude;
        // A zero vector is divided by 0.01 instead, so it stays (0,0) rather than turning into
        // NaN.
        if (mag <= 0.0f) mag = 0.01f;
        x /= mag;
        y /= mag;
    }
    public GameVec normalized
    {
        get
        {
            float mag = magnitude;
            if (mag <= 0.0f) mag = 0.01f;
            return new GameVec(x / mag, y / mag);
        }
    }

    public static GameVec operator +(GameVec lhs, GameVec rhs)
    {
        return new GameVec(lhs.x + rhs.x, lhs.y + rhs.y);
    }
    public static GameVec operator -(GameVec lhs, GameVec rhs)
    {
        return new GameVec(lhs.x - rhs.x, lhs.y - rhs.y);
    }
    public static GameVec operator -(GameVec lhs)
    {
        return new GameVec(-lhs.x, -lhs.y);
    }
    public static GameVec operator *(GameVec lhs, float rhs)
    {
        return new GameVec(lhs.x * rhs, lhs.y * rhs);
    }
    public static GameVec operator *(GameVec lhs, double rhs)
    {
        return new GameVec((float)(lhs.x * rhs), (float)(lhs.y * rhs));
    }
    public static GameVec operator /(GameVec lhs, float rhs)
    {
        return new GameVec(lhs.x / rhs, lhs.y / rhs);
    }

    public static explicit operator GameVec(Vector2 rhs)
    {
        return new GameVec(rhs.x, rhs.y);
    }

    public static bool operator ==(GameVec lhs, GameVec rhs)
    {
        // Exact float comparison; use ApproxEquals for tolerance.
        return lhs.x == rhs.x && lhs.y == rhs.y;
    }
    public override int GetHashCode()
    {
        return x.GetHashCode() << 4 + y.GetHashCode();
    }

    public static bool operator !=(GameVec lhs, GameVec rhs)
    {
        return lhs.x != rhs.x || lhs.y != rhs.y;
    }
    public override bool Equals(object obj)
    {
        if (!(obj is GameVec))
            return false;
        GameVec rhs = (GameVec)obj;
        return this == rhs;
    }

    public static float Distance(GameVec lhs, GameVec rhs)
    {
        float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }
    public static float DistanceSqr(GameVec lhs, GameVec rhs)
    {
        float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y;
        return dx * dx + dy * dy;
    }
    public static float DistanceSqr(GameVec lhs, Coord2 rhs)
    {
        float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y;
        return dx * dx + dy * dy;
    }
    public static float DistanceSqr(GameVec lhs, float rhsX, float rhsY)
    {
        float dx = lhs.x - rhsX, dy = lhs.y - rhsY;
        return dx * dx + dy * dy;
    }

    /// <summary>
    /// Compares squared distances to avoid the square root, and is true when the points are exactly
    /// dist apart.
    /// </summary>
    public static bool DistanceCompare(GameVec lhs, GameVec rhs, float dist)
    {
        return DistanceSqr(lhs, rhs) <= dist * dist;
    }

    public float ToTheta()
    {
        // Returns radians from -pi to pi, measured from +x toward +y.
        return Mathf.Atan2(y, x);
    }
    public float ToThetaDeg()
    {
        return Mathf.Atan2(y, x) * Mathf.Rad2Deg;
    }
    
    public static float Dot(GameVec lhs, GameVec rhs)
    {
        return lhs.x * rhs.x + lhs.y * rhs.y;
    }
    /// <summary>
    /// Makes copies and normalizes
    /// </summary>
    public static float DotNormalized(GameVec lhs, GameVec rhs)
    {
        // lhs and rhs are by-value copies, so the caller's vectors stay unnormalized.
        lhs.normalize();
        rhs.normalize();
    
        return lhs.x * rhs.x + lhs.y * rhs.y;
    }

    public GameVec SetLength(float len)
    {
        // A zero vector stays zero whatever len is, since both of its components are 0.
        float mag = magnitude;
        if (mag <= 0.0f) mag = 0.01f;
        float mult = len / mag;
        return new GameVec(x * mult, y * mult);
    }

    //--------------------------------------------------------------------------
    public override string ToString()
    {
        // Prints two integer digits and two decimals, so 3.5 prints as 03.50.
        return string.Format("[{0:00.00},{1:00.00}]", x, y);
    }

    //--------------------------------------------------------------------------
    public bool ApproxEquals(GameVec rhs)
    {
        float dx = x - rhs.x, dy = y - rhs.y;
        // A squared distance below 0.01 means the points are within 0.1 of each other.
        return dx * dx + dy * dy < 0.01f;
    }
    public static GameVec MoveTowards(GameVec lhs, GameVec rhs, float amount)
    {
        GameVec diff = rhs - lhs;
        float mag = diff.magnitude;
        if (mag == 0)
            return lhs;
        float coef = 1f;
        // Caps the step at amount. From (0,0) toward (10,0) with amount 4, coef is 0.4 and the
        // result is (4,0). With amount 12, coef stays 1 and the result is rhs itself.
        if (mag > amount)
            coef = amount / mag;
        return lhs + diff * coef;
    }
    public static GameVec Lerp(GameVec lhs, GameVec rhs, float amount)
    {
        // amount is not clamped, so values outside 0..1 extrapolate past lhs or rhs.
        float ac = 1f - amount;
        return lhs * ac + rhs * amount;
    }
    /// <summary>
    /// CW maps (1,0) to (0,-1), and CCW maps (1,0) to (0,1).
    /// </summary>
    public GameVec RotatedCW { get { return new GameVec(y, -x); } }
    public GameVec RotatedCCW { get { return new GameVec(-y, x); } }
    public void Rotate(float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;

        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);

        // Standard 2D rotation: positive degrees turn counterclockwise, so Rotate(90) on (1,0)
        // gives about (0,1), matching RotatedCCW.
        float nx = x * cos - y * sin;
        float ny = y * cos + x * sin;
        x = nx;
        y = ny;
    }

    //--------------------------------------------------------------------------
    public void Write(System.IO.BinaryWriter writer)
    {
        // Writes eight bytes, x then y, and Read must consume them in the same order.
        writer.Write(x);
        writer.Write(y);
    }
    public void Read(System.IO.BinaryReader reader)
    {
        x = reader.ReadSingle();
        y = reader.ReadSingle();
    }

    void WriteFixed32(System.IO.BinaryWriter writer, float min, float max)
    {
        // MathUtils.ToRatio01 maps each axis to a ratio over [min, max]. The ratio is scaled to
        // 0..65535 and truncated into a ushort, so a vector takes four bytes.
        float rx = MathUtils.ToRatio01(x, min, max);
        float ry = MathUtils.ToRatio01(y, min, max);
        ushort ux = (ushort)(rx * 65535f);
        ushort uy = (ushort)(ry * 65535f);
        writer.Write(ux);
        writer.Write(uy);
    }

    void ReadFixed32(System.IO.BinaryReader reader, float min, float max)
    {
        ushort ux = reader.ReadUInt16();
        ushort uy = reader.ReadUInt16();
        // Reverses WriteFixed32. Because the write truncates, a round trip can lose up to one
        // step, where one step is (max - min) / 65535.
        float rx = ux / 65535f;
        float ry = uy / 65535f;
        x = MathUtils.FromRatio(rx, min, max);
        y = MathUtils.FromRatio(ry, min, max);
    }

    public void WriteFixed_Pos(System.IO.BinaryWriter writer)
    {
        // Positions use 0..64, so one step is about 0.001. Writer and reader must use the same
        // range.
        WriteFixed32(writer, 0, kMaxPos);
    }
    public void ReadFixed_Pos(System.IO.BinaryReader reader)
    {
        ReadFixed32(reader, 0, kMaxPos);
    }

    public void WriteFixed_Vel(System.IO.BinaryWriter writer)
    {
        // Velocities use -32..32, the same 64-unit span and step as positions.
        WriteFixed32(writer, -kMaxVel, kMaxVel);
    }
    public void ReadFixed_Vel(System.IO.BinaryReader reader)
    {
        ReadFixed32(reader, -kMaxVel, kMaxVel);
    }

    const float kMaxPos = 64;
    const float kMaxVel = 32;


    //--------------------------------------------------------------------------
    public static readonly GameVec zero = new GameVec(0, 0);
    public static readonly GameVec one = new GameVec(1, 1);
    /// <summary>
    /// zero, invalid and Default all hold (0,0), so they compare equal with ==.
    /// </summary>
    public static readonly GameVec invalid = new GameVec(0, 0);
    public static readonly GameVec Default = new GameVec(0, 0);
    public static GameVec CreateRandom()
    {
        // Unity's float Random.Range includes both ends. Each axis is drawn separately, so the
        // point falls in a square, not a circle.
        return new GameVec(UnityEngine.Random.Range(-128f, 128f), UnityEngine.Random.Range(-128f, 128f));
    }
    public static GameVec CreateRandomPositive()
    {
        return new GameVec(UnityEngine.Random.Range(0f, 256f), UnityEngine.Random.Range(0f, 256f));
    }
    public static GameVec CreateRandomUnity()
    {
        return new GameVec(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
    }

    public static explicit operator Vector2(GameVec gv)
    {
        return new Vector2(gv.x, gv.y);
    }

    public static GameVec GenRandom_UnitCircle()
    {
        // Picks a uniform angle, so the result has length 1 up to float rounding, unlike
        // CreateRandomUnity.
        float theta = UnityEngine.Random.Range(0f, Mathf.PI * 2);
        return new GameVec(Mathf.Cos(theta), Mathf.Sin(theta));
    }
}
