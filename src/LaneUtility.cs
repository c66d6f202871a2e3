/*
 * Converts lane numbers to viewport X. Normal lanes sit at five evenly spaced points across the
 * inner play area, and special lanes sit midway between neighbouring normal lanes.
 */
using UnityEngine;

public static class LaneUtility
{
    public static float GetNormalLaneXByNumber(int laneNumber)
    {
        return GetNormalLaneX(laneNumber - 1);
    }

    public static float GetNormalLaneX(int laneIndex)
    {
        return PlayAreaUtility.GetViewportXFromPlayAreaRate(Mathf.Clamp01(laneIndex / 4f));
    }

    public static float GetSpecialLaneX(int specialLaneNumber)
    {
        // Special lane 6 maps to index 0, which lies between normal lanes 1 and 2. Numbers outside
        // 6 to 9 clamp to the end pairs.
        int specialIndex = Mathf.Clamp(specialLaneNumber - 6, 0, 3);
        float left = GetNormalLaneX(specialIndex);
        float right = GetNormalLaneX(specialIndex + 1);
        return (left + right) * 0.5f;
    }
}
