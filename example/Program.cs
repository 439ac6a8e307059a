// The host: loads the plug-in as BepInEx would, then makes the calls of the stand-in game that the
// plug-in patches, and prints what comes back. Its only argument is the game's revision (31829).
using System;
using System.Linq;
using APEX_Prisoners;
using GameData;
using Gear;
using Player;
using UnityEngine;
using State = Player.PlayerLocomotion.PLOC_State;

if (args.Length > 0)
    CellBuildData.Revision = int.Parse(args[0]);
var plugin = new EntryPoint();
plugin.Load();
if (plugin.UnloadRequested)
{
    Console.WriteLine("The plug-in asked to unload: nothing is patched.");
    return;
}

// Recoil reduce: an aimed shot while the mouse moves, then the same shot with the mouse still.
var shooter = new PlayerAgent();
var weapon = (BulletWeapon)shooter.FPItemHolder.WieldedItem;
var look = new LookCameraController();
var recoil = new FPS_RecoilSystem { m_fpsCamera = new FPSCamera { m_owner = shooter } };
var data = new RecoilDataBlock();
(data.verticalScale.Min, data.verticalScale.Max) = (1f, 1f);
(data.horizontalScale.Min, data.horizontalScale.Max) = (0.5f, 0.5f);
(data.power.Min, data.power.Max) = (1f, 1f);
shooter.FPItemHolder.ItemAimTrigger = true;
foreach (float mouse in new[] { 0.2f, 0f })
{
    for (int i = 0; i < 4; i++)
    {
        Clock.Time += 0.02f;
        look.m_lookInputMouse = new Vector2(mouse, mouse);
        look.MouseLookUpdate();
    }
    weapon.Fire();
    Vector2 kick = recoil.ApplyRecoil(false, data);
    Console.WriteLine($"Aimed shot, mouse delta {mouse} a look update: kick {kick}; ranges after: vertical {data.verticalScale.Min}..{data.verticalScale.Max}, " +
        $"horizontal {data.horizontalScale.Min}..{data.horizontalScale.Max}, power {data.power.Min}..{data.power.Max}");
}

// Super slide: run for a second, crouch and slide to the end; then slide again and jump after 0.4 s.
var slider = new PlayerAgent();
var locomotion = slider.Locomotion;
void Step()
{
    Clock.Time += 1f / 30f;
    locomotion.CurrentState.FixedUpdate();
    locomotion.CurrentState.Update();
}
void RunThenCrouch()
{
    locomotion.CrouchKey = false;
    locomotion.ChangeState(State.Stand);
    locomotion.ChangeState(State.Run);
    for (int i = 0; i < 30; i++)
        Step();
    locomotion.CrouchKey = true;
    Step();
}
RunThenCrouch();
var speeds = Enumerable.Range(0, 60).Select(_ => { Step(); return locomotion.HorizontalVelocity.magnitude; }).ToList();
Console.WriteLine($"Slide speeds (run {slider.PlayerData.runMoveSpeed}, crouch {slider.PlayerData.crouchMoveSpeed}): " +
    string.Join(" ", speeds.TakeWhile(s => s > slider.PlayerData.crouchMoveSpeed).Select(s => s.ToString("F2"))) + $" then {speeds.Last():F2}");
RunThenCrouch();
for (int i = 0; i < 12; i++)
    Step();
locomotion.ChangeState(State.Jump);
Console.WriteLine($"Jump after 0.4 s of sliding: horizontal speed {locomotion.HorizontalVelocity.magnitude:F2}, " +
    $"air-speed cap {((PLOC_Jump)locomotion.CurrentState).m_maxHorizontalVelocity:F2}");

// Run-reload: a reload started while running, the run while reloading, and a run started while reloading.
var runner = new PlayerAgent();
var inventory = new PlayerInventoryBase { Owner = runner };
runner.Locomotion.ChangeState(State.Run);
runner.FPItemHolder.IsRunning = true;
Console.WriteLine($"Running: a reload can start: {inventory.CanReloadCurrent()}; still running: {runner.Locomotion.IsRunning}");
foreach (bool reloading in new[] { true, false })
{
    runner.FPItemHolder.WieldedItem.IsReloading = reloading;
    runner.Locomotion.CurrentState.FixedUpdate();
    Console.WriteLine($"Run step, reloading {reloading}: speed {runner.Locomotion.HorizontalVelocity.magnitude:F2}");
}
runner.Locomotion.ChangeState(State.Stand);
runner.FPItemHolder.WieldedItem.IsReloading = true;
runner.Locomotion.RunKey = true;
runner.Locomotion.CurrentState.Update();
Console.WriteLine($"Standing and reloading, run key held: now {runner.Locomotion.m_currentStateEnum}, still reloading: {runner.FPItemHolder.WieldedItem.IsReloading}");
