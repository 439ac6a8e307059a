/*
 * Checks how the plug-in loads. On the supported revision it patches, writes or reads its config
 * and logs OK. On a newer revision it logs an error, asks to unload and patches nothing. A false
 * key in the config switches off only that feature, and debug lines reach the local chat only
 * while Logs.canChat is set. Every test begins with Host.Start, which removes earlier patches and
 * resets the managers' fields, so each load starts fresh.
 */
using System.IO;
using APEX_Prisoners;
using BepInEx;
using HarmonyLib;
using Player;
using Xunit;
using State = Player.PlayerLocomotion.PLOC_State;

namespace Tests;

public class LoadTests
{
    [Fact]
    public void SupportedBuildPatchesCopiesTheConfigAndLogsOk()
    {
        var plugin = Host.Start();

        Assert.Contains("[Message:Mibevo.APEX_Prisoners] OK", Host.Log.ToString());
        Assert.False(plugin.UnloadRequested);
        Assert.True(Recoil_Manager.is_allowed && Slide_Manager.is_allowed && RunReload_Manager.is_allowed);
        var locomotion = new PlayerAgent().Locomotion;
        locomotion.ChangeState(State.Run);
        // The stub's CommonEnter records the clock's own time, so an enter time 0.2 s earlier
        // shows that a patch on it is in place.
        Assert.Equal(Clock.Time - 0.2f, ((PLOC_Run)locomotion.CurrentState).m_enterTime);
        // Only the current version's patches hook the methods that the older classes patched.
        var recoil = Harmony.GetPatchInfo(AccessTools.Method(typeof(FPS_RecoilSystem), "ApplyRecoil"));
        Assert.Single(recoil.Prefixes);
        Assert.Single(recoil.Postfixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(PLOC_Base), "GetHorizontalVelocityFromInput")).Prefixes);
    }

    [Fact]
    public void NewerBuildLogsTheErrorUnloadsAndPatchesNothing()
    {
        // Revision 31830 is newer than the default 31829, which sends the load down the error
        // path.
        var plugin = Host.Start(revision: 31830);

        Assert.Contains("[Error  :Mibevo.APEX_Prisoners] The plugin version is lower than the game version, please update.", Host.Log.ToString());
        Assert.True(plugin.UnloadRequested);
        Assert.False(Harmony.HasAnyPatches("Mibevo.APEX_Prisoners"));
        Assert.False(Recoil_Manager.is_allowed || Slide_Manager.is_allowed || RunReload_Manager.is_allowed);
    }

    [Fact]
    public void FirstLoadWritesTheConfigAndAFalseKeySwitchesOnlyThatFeatureOff()
    {
        Host.Start();
        string written = File.ReadAllText(Path.Combine(Paths.ConfigPath, Host.ConfigName));
        Assert.StartsWith("[APEX: Prisoners]", written);
        foreach (string key in new[] { "Allow Recoil Reduce", "Allow Super Slide", "Allow Run-Reload" })
            Assert.Contains($"{key} = true", written);
        Assert.Contains("## You can use sliding for short acceleration, super jumping and fast downhill.", written);

        // The file written by the first start comes back with one key set to false, so Bind reads
        // that value and the other keys keep true.
        Host.Start(config: written.Replace("Allow Super Slide = true", "Allow Super Slide = false"));

        Assert.True(Recoil_Manager.is_allowed && RunReload_Manager.is_allowed);
        Assert.False(Slide_Manager.is_allowed);
    }

    [Fact]
    public void DebugLinesGoToTheLocalChatOnlyWhileChatIsOn()
    {
        Host.Start();
        var locomotion = new PlayerAgent().Locomotion;

        // Host.Start sets canChat to false, so this change of state must not reach the chat.
        locomotion.ChangeState(State.Crouch);
        Assert.DoesNotContain("[Chat]", Host.Log.ToString());

        Logs.canChat = true;
        locomotion.ChangeState(State.Stand);
        Assert.Contains("[Chat] Stand => Stand", Host.Log.ToString());
    }
}
