/*
 * Loads a Harmony plugin that replaces Valheim's biome choice with its own layout. It also
 * registers a ConfigSync so peers must pass a version check against 0.1.5. Awake applies every
 * patch in the assembly. The GetBiome prefix computes the biome itself and skips the original. It
 * checks in a fixed order, and the first rule that matches wins: menu world, outer circles, ocean,
 * mountains, noise-driven bands, then distance fallbacks.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using ServerSync;

namespace ZalveTro
{
     [BepInPlugin(ModGuid, ModName, ModVer)]
     public class Mod : BaseUnityPlugin
     {
          /// <summary>
          /// Also serves as the Harmony instance id.
          /// </summary>
          public const string ModGuid = AuthorName + "." + ModName;

          private const string AuthorName = "Nordwright";
          private const string ModName = "Symetix_Worldgen";
          private const string ModVer = "0.1.5";

          private Harmony _harmony;

          private void Awake()
          {
               _harmony = new Harmony(ModGuid);
               _harmony.PatchAll();
          }

          /// <summary>
          /// A field initializer, so the ConfigSync joins the static set when the plugin object is
          /// built, before Awake runs.
          /// </summary>
          readonly ConfigSync configSync = new ConfigSync(ModName)
               { DisplayName = ModName, CurrentVersion = ModVer, MinimumRequiredVersion = ModVer };
          [HarmonyPatch(
               typeof(WorldGenerator),
               nameof(WorldGenerator.GetBiome),
               new[] { typeof(float), typeof(float) })]
          private static class WorldGenerator_GetBiome_Patch
          {
               // Returns false on every path, so the original GetBiome never runs and __result
               // alone decides the biome.
               public static bool Prefix(
                    WorldGenerator __instance,
                    float wx,
                    float wy,
                    ref Heightmap.Biome __result)
               {
                    // The menu world uses only two biomes: base height at or above 0.4 gives
                    // Mountain, anything else BlackForest.
                    if (__instance.m_world.m_menu)
                    {
                         if (__instance.GetBaseHeight(wx, wy, true) >= 0.4f)
                         {
                              __result = Heightmap.Biome.Mountain;
                              return false;
                         }

                         __result = Heightmap.Biome.BlackForest;
                         return false;
                    }

                    float magnitude = new Vector2(wx, wy).magnitude;
                    float baseHeight = __instance.GetBaseHeight(wx, wy, false);
                    // WorldAngle scaled by 100 shifts the ring boundaries so they waver with
                    // direction around the origin.
                    float angleOffset = __instance.WorldAngle(wx, wy) * 100f;

                    // A circle centred at (0, 2700). With an offset of 0, the point (0, -9400)
                    // lies 12100 away, past 12000, and so becomes AshLands. This test comes before
                    // the ocean test, so even low ground out there is AshLands.
                    if (new Vector2(wx, wy - 2700f).magnitude > 12000f + angleOffset)
                    {
                         __result = Heightmap.Biome.AshLands;
                         return false;
                    }

                    if (baseHeight <= 0.02)
                    {
                         __result = Heightmap.Biome.Ocean;
                         return false;
                    }

                    // The mirrored circle, centred at (0, -2700), yields DeepNorth beyond it, or
                    // Mountain where base height exceeds 0.4.
                    if (new Vector2(wx, wy + 2700f).magnitude > 12000f + angleOffset)
                    {
                         if (baseHeight > 0.4f)
                         {
                              __result = Heightmap.Biome.Mountain;
                              return false;
                         }

                         __result = Heightmap.Biome.DeepNorth;
                         return false;
                    }

                    if (baseHeight > 0.4f)
                    {
                         __result = Heightmap.Biome.Mountain;
                         return false;
                    }

                    // Swamp needs noise above 0.6, a distance of 2000 to 8000 from the origin, and
                    // low ground between 0.05 and 0.25.
                    if (Mathf.PerlinNoise((__instance.m_offset0 + wx) * 0.001f, (__instance.m_offset0 + wy) * 0.001f) > 0.6f &&
                         magnitude > 2000f &&
                         magnitude < 8000f &&
                         baseHeight > 0.05f &&
                         baseHeight < 0.25f)
                    {
                         __result = Heightmap.Biome.Swamp;
                         return false;
                    }

                    float mistNoise = Mathf.PerlinNoise((__instance.m_offset4 + wx) * 0.001f, (__instance.m_offset4 + wy) * 0.001f);
                    // Inside the band from 7500 plus the offset to 10000, noise from 0.35 up to
                    // 0.43 gives Mistlands. Noise above that, for example 0.5, gives Meadows.
                    if (mistNoise > 0.35f && magnitude > 7500f + angleOffset && magnitude < 10000f)
                    {
                         __result = (mistNoise < 0.43f) ? Heightmap.Biome.Mistlands : Heightmap.Biome.Meadows;
                         return false;
                    }

                    // Plains and the next BlackForest rule use separate noise offsets, so their
                    // patches do not line up.
                    if (Mathf.PerlinNoise((__instance.m_offset1 + wx) * 0.001f, (__instance.m_offset1 + wy) * 0.001f) > 0.4f &&
                         magnitude > 3000f + angleOffset &&
                         magnitude < 8000f)
                    {
                         __result = Heightmap.Biome.Plains;
                         return false;
                    }

                    if (Mathf.PerlinNoise((__instance.m_offset2 + wx) * 0.001f, (__instance.m_offset2 + wy) * 0.001f) > 0.4f &&
                         magnitude > 600f + angleOffset &&
                         magnitude < 6000f)
                    {
                         __result = Heightmap.Biome.BlackForest;
                         return false;
                    }

                    // Land that no earlier rule claimed becomes BlackForest past 5000 plus the
                    // offset, and Meadows nearer the centre.
                    if (magnitude > 5000f + angleOffset)
                    {
                         __result = Heightmap.Biome.BlackForest;
                         return false;
                    }

                    __result = Heightmap.Biome.Meadows;
                    return false;
               }
          }
     }
}
