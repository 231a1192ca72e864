/*
 * Holds one shared scale coefficient and uses it to turn stat values into integers.
 */
using UnityEngine;

public static class StatScalarMath
{
    public static int LocalAdjustLevel = 0;
    public static float LocalAdjustCoef = 1f;

    public static void SetLocalAdjust(int level)
    {
        LocalAdjustLevel = level;
        LocalAdjustCoef = 1f;
        // The coefficient is 1.05 to the power level-1. Level 3 gives 1.1025, turning 100 into
        // 110; level 1 or less gives 1.
        for (int i = 0; i < level - 1; i++)
        {
            LocalAdjustCoef *= 1.05f;
        }
    }

    public static StatScalarLocal LocalizeStatScalar(StatScalar relative)
    {
        return new StatScalarLocal((int)(relative.Val * StatScalarMath.LocalAdjustCoef));
    }
}
