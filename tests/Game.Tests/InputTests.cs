using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

public class InputTests : EngineTest
{
    [Fact]
    public void GamepadModeFollowsTheControlScheme()
    {
        SceneKit.Obj<EventSystem>("EventSystem", null);
        ManageOnlyController.SetPlayerInput(SceneKit.Obj<PlayerInput>("PlayerInput", null));
        GameObject hint = SceneKit.Obj("GamepadHint", null, typeof(SetActiveOnControllerOnly));
        Engine.Step();
        Assert.False(hint.activeSelf);

        Gamepad.current.buttonSouth.Press();
        Engine.Step();
        Assert.True(ManageOnlyController.IsControllerActive());
        Assert.True(hint.activeSelf);

        Gamepad.current.buttonSouth.Release();
        Mouse.current.leftButton.Press();
        Engine.Step();
        Assert.False(ManageOnlyController.IsControllerActive());
        Assert.False(hint.activeSelf);
    }
}
