/*
 * Checks the slide that follows crouching at run speed. RunThenCrouch puts locomotion in the run
 * state, steps it, presses crouch and returns the speed reached. The tests then step on and read
 * Slide_Manager.is_gliding, a static flag, to see when the slide ends. They also check how the
 * slide speed carries into a jump, a fall or a landing. One test adds a plane to the static
 * Physics.Planes list to make a slope. Another starts without "Allow Super Slide" and expects no
 * slide.
 */
using APEX_Prisoners;
using Player;
using UnityEngine;
using Xunit;
using State = Player.PlayerLocomotion.PLOC_State;

namespace Tests;

public class SlideTests
{
    private PlayerAgent player;
    private PlayerLocomotion locomotion;

    private void Start(string config = null)
    {
        Host.Start(config: config);
        player = new PlayerAgent();
        locomotion = player.Locomotion;
    }

    private float Speed => locomotion.HorizontalVelocity.magnitude;

    /// <summary>Runs for the given steps, crouches, and gives the speed of the first crouch step.</summary>
    private float RunThenCrouch(int runSteps = 30)
    {
        // The crouch key is cleared first, so a second call in the same test starts again from a
        // plain run.
        locomotion.CrouchKey = false;
        locomotion.ChangeState(State.Run);
        for (int i = 0; i < runSteps; i++)
            Host.Step(locomotion);
        locomotion.CrouchKey = true;
        Host.Step(locomotion);
        // The first step after the key press only switches to the crouch state, so speed is read
        // after the next step.
        Assert.Equal(State.Crouch, locomotion.m_currentStateEnum);
        Host.Step(locomotion);
        return Speed;
    }

    [Fact]
    public void ASlideAfterARunIsBoostedThenDecaysToCrouchSpeedAndJumpsAsASlideJump()
    {
        Start();
        float run = player.PlayerData.runMoveSpeed, crouch = player.PlayerData.crouchMoveSpeed;

        float last = RunThenCrouch();
        // After 30 run steps the slide starts at 1.52 times run speed. With a run speed of 5, for
        // example, that is 7.6.
        Assert.Equal(run * 1.52f, last, 3);
        // The loop is capped at 60 steps. Every step must be strictly slower until is_gliding
        // clears.
        for (int i = 0; i < 60 && Slide_Manager.is_gliding; i++)
        {
            Host.Step(locomotion);
            Assert.True(Speed < last);
            last = Speed;
        }
        Assert.False(Slide_Manager.is_gliding);
        Assert.Equal(crouch, Speed, 3);

        RunThenCrouch();
        for (int i = 0; i < 9; i++)
            Host.Step(locomotion);
        float slide = Speed;
        locomotion.ChangeState(State.Jump);

        // A jump from a slide gives 1.3 times the slide speed. The jump's cap is that speed
        // clamped between air speed and 1.6 times run speed. With a run speed of 5, a jump speed
        // of 10.4 is capped at 8.
        Assert.Equal(slide * 1.3f, Speed, 3);
        float cap = ((PLOC_Jump)locomotion.CurrentState).m_maxHorizontalVelocity;
        Assert.Equal(Mathf.Clamp(Speed, player.PlayerData.airMoveSpeed, run * 1.6f), cap);
    }

    [Fact]
    public void AShortRunGivesNoBoostAndABlockedStepEndsTheSlide()
    {
        Start();
        // Six run steps give a slide that starts below run speed but still glides.
        Assert.True(RunThenCrouch(runSteps: 6) < player.PlayerData.runMoveSpeed);
        Assert.True(Slide_Manager.is_gliding);

        // A zero last move stands for a blocked step, so the next step ends the slide at crouch
        // speed.
        player.PlayerCharacterController.m_lastActualFixedMove = new Vector3(0, 0, 0);
        Host.Step(locomotion);

        Assert.False(Slide_Manager.is_gliding);
        Assert.Equal(player.PlayerData.crouchMoveSpeed, Speed, 3);
    }

    [Fact]
    public void ASlopePushesTheSlideDownhill()
    {
        Start();
        // Downhill is to the player's right (+x) on this 30 degree slope.
        Physics.Planes.Add((new Vector3(0, 0, 0), new Vector3(0.5f, 0.866f, 0)));

        RunThenCrouch();
        Host.Step(locomotion);

        // One step on the slope pushes the velocity toward +x by more than 0.4.
        Assert.True(locomotion.HorizontalVelocity.x > 0.4f);
    }

    [Fact]
    public void FallingMidSlideKeepsTheSlideSpeedAndLandingKeepsTheJumpSpeedForOneStep()
    {
        Start();
        RunThenCrouch();
        float slide = Speed;
        locomotion.ChangeState(State.Fall);
        // A fall during a slide takes the slide speed as its horizontal cap.
        Assert.Equal(slide, ((PLOC_Fall)locomotion.CurrentState).m_maxHorizontalVelocity, 3);

        locomotion.ChangeState(State.Jump);
        float landing = Speed;
        // Landing keeps the jump speed for one step, then drops to walk speed.
        locomotion.ChangeState(State.Stand);
        Host.Step(locomotion);
        Assert.Equal(landing, Speed, 3);
        Host.Step(locomotion);
        Assert.Equal(player.PlayerData.walkMoveSpeed, Speed, 3);
    }

    [Fact]
    public void SwitchedOffCrouchingAtRunSpeedGivesNoSlide()
    {
        Start(Host.ConfigWithout("Allow Super Slide"));

        Assert.Equal(player.PlayerData.crouchMoveSpeed, RunThenCrouch(), 3);
    }
}
