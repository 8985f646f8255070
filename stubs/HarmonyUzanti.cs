// Stand-in for the PatchAll(Type) of BepInEx's Harmony build; it hands on to Lib.Harmony's class processor.
using System;

namespace HarmonyLib
{
    public static class HarmonyUzanti
    {
        public static void PatchAll(this Harmony harmony, Type tip)
        {
            harmony.CreateClassProcessor(tip).Patch();
        }
    }
}
