/*
 * Holds one shared read-only flag, IsDemo, which is fixed to true.
 */
using UnityEngine;

public static class BuildVariant
{
    public static readonly bool IsDemo = true;
}
