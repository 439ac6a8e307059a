/*
 * When the game's build revision is 31829 or lower, this entry point applies every Harmony patch
 * in the assembly. It then reads three on/off switches from a config file and copies them into the
 * recoil, slide and run-reload managers. On a higher revision it logs an error and unloads
 * instead. The patches go in before the switches are copied, but each patch checks its manager's
 * is_allowed flag. Those flags start false, so no patch changes gameplay until this method sets
 * them.
 */
using System.IO;
using BepInEx;
using BepInEx.IL2CPP;
using HarmonyLib;
using BepInEx.Configuration;

namespace APEX_Prisoners;

[BepInDependency("dev.gtfomodding.gtfo-api", BepInDependency.DependencyFlags.HardDependency)]
[BepInPlugin("Mibevo.APEX_Prisoners", "APEX_Prisoners", "2.5.4")]
public class EntryPoint : BasePlugin
{
    public static ConfigEntry<bool> is_allowed_recoil { get; private set; }
    public static ConfigEntry<bool> is_allowed_slide { get; private set; }
    public static ConfigEntry<bool> is_allowed_RunReload { get; private set; }
    private Harmony m_Harmony;
    public override void Load()
    {
        // A revision above 31829 takes the else branch, and no patch or config binding happens.
        if (CellBuildData.GetRevision() <= 31829)
        {
            m_Harmony = new Harmony("Mibevo.APEX_Prisoners");
            m_Harmony.PatchAll();
            // Passing true saves the file when it is created, so a missing config appears on disk
            // with the three defaults below, all true.
            var config = new ConfigFile(Path.Combine(Paths.ConfigPath, "Mibevo.APEX_Prisoners.cfg"), true);
            is_allowed_recoil = config.Bind("APEX: Prisoners", "Allow Recoil Reduce", true, "The recoil of the gun will be lowered when you move the mouse, making it easier for you to fire while moving.");
            is_allowed_slide = config.Bind("APEX: Prisoners", "Allow Super Slide", true, "You can use sliding for short acceleration, super jumping and fast downhill.");
            is_allowed_RunReload = config.Bind("APEX: Prisoners", "Allow Run-Reload", true, "You can reload your weapons while running, but there is a little speed penalty.");
            // The values are copied once at load, so changing the config entries later has no
            // effect on the managers' flags.
            Recoil_Manager.is_allowed = is_allowed_recoil.Value;
            Slide_Manager.is_allowed = is_allowed_slide.Value;
            RunReload_Manager.is_allowed = is_allowed_RunReload.Value;
            Logs.Info($"OK");
        }
        else
        {
            Logs.Error($"The plugin version is lower than the game version, please update.");
            Unload();
        }
    }
}
