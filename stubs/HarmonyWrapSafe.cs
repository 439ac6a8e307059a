// Stand-in for HarmonyX's [HarmonyWrapSafe], which BepInEx ships and NuGet does not serve. HarmonyX wraps
// such a patch so that an exception in it is logged instead of thrown; the served Lib.Harmony has no
// such wrapping, so here it is a marker only.
using System;

namespace HarmonyLib
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class HarmonyWrapSafe : Attribute
    {
    }
}
