using System;
using System.IO;
using System.Linq;
using System.Reflection;
using APEX_Prisoners;
using BepInEx;
using HarmonyLib;
using Player;
using UnityEngine;
using Xunit;

// The tests share the game's and the plug-in's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>Plays BepInEx and the game for the tests, as the example does.</summary>
internal static class Host
{
    public const string ConfigName = "Mibevo.APEX_Prisoners.cfg";

    public static StringWriter Log;

    // The managers' fields as the game starts, before any load; their collections start empty.
    private static readonly (FieldInfo field, object value)[] fresh = new[] { typeof(Recoil_Manager), typeof(Slide_Manager), typeof(RunReload_Manager) }
        .SelectMany(manager => manager.GetFields(BindingFlags.Public | BindingFlags.Static))
        .Select(field => (field, field.GetValue(null))).ToArray();

    /// <summary>
    /// Starts the game afresh in an empty game folder, with an optional config file already there, and
    /// loads the plug-in as BepInEx does. The patches of an earlier load are removed first, as a restart
    /// of the game would, since a second Load() would patch every method twice.
    /// </summary>
    public static EntryPoint Start(int revision = 31829, string config = null)
    {
        new Harmony("Mibevo.APEX_Prisoners").UnpatchAll("Mibevo.APEX_Prisoners");
        foreach (var (field, value) in fresh)
            field.SetValue(null, field.FieldType.IsValueType ? value : Activator.CreateInstance(field.FieldType));
        Logs.canChat = false;
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        if (config != null)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, ConfigName), config);
        }
        CellBuildData.Revision = revision;
        Clock.Time = 10f;
        Physics.Planes.Clear();
        Console.SetOut(Log = new StringWriter());
        var plugin = new EntryPoint();
        plugin.Load();
        return plugin;
    }

    /// <summary>A config file with one feature switched off.</summary>
    public static string ConfigWithout(string key) => $"[APEX: Prisoners]\n{key} = false\n";

    /// <summary>One fixed step and one frame of the player's current state.</summary>
    public static void Step(PlayerLocomotion locomotion)
    {
        Clock.Time += 1f / 30f;
        locomotion.CurrentState.FixedUpdate();
        locomotion.CurrentState.Update();
    }
}
