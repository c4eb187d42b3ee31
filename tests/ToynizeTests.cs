using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J10 Toynize and J12 Corny the pet, in a stage, with the rules they rest on.
public class ToynizeTests
{
    static Vector3 Body(StageParts s) { return s.Controller.transform.position; }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", was " + actual);
    }

    static void Click(JoyStickButton button)
    {
        button.OnPointerDown(null);
        Host.Step();
        button.OnPointerUp(null);
    }

    [Fact]
    public void JackToynizesTheNearestToyAndAPlatformToyChosenWithTheArrowsDrivesThemAndLeaves()
    {
        Host.Reset();
        Tenny tenny = null;
        Toy block = null;
        Dron dron = null;
        var s = StageScene.Load(build: st =>
        {
            tenny = Toys.Tenny(new Vector2(-0.5f, 0), st.Tools);
            block = Toys.Make("Block", new Vector2(2.2f, 0), st.Tools);
            dron = Toys.Drone(new Vector2(4f, 1f), 4f, 8f, st.Tools);
            st.GM.tools = new[] { tenny.gameObject, block.gameObject };
        });
        Host.Run(0.2f);
        var sprite = tenny.transform.GetChild(0).GetComponent<SpriteRenderer>();
        Assert.Same(tenny.gameObject, s.Trigger._target);          // the toy within reach is marked
        Assert.True(tenny.BorderCheck());
        Assert.Equal(17, sprite.sortingOrder);

        // The Possession key toynizes it: Jack goes into it, its function button and the status window show it.
        Host.Tap("Possession");
        Host.Run(0.4f);
        Assert.Equal(PlayerController.State.ToolPos, s.Controller._state);
        Assert.Equal(Toy.State.Possession, tenny._state);
        Assert.Same(s.Controller.transform, tenny.transform.parent);
        Assert.Equal(LayerMask.NameToLayer("Default"), tenny.gameObject.layer);
        Assert.False(s.Jack.gameObject.activeSelf);
        Assert.False(tenny.BorderCheck());
        Assert.NotNull(tenny.transform.Find("Player Toynize Effect"));
        Assert.True(s.FunctionButton.gameObject.activeSelf);
        var icon = s.FunctionButton.transform.Find("Tenny").GetComponent<Image>();
        Assert.True(icon.gameObject.activeSelf);
        Assert.Same(icon, s.FunctionButton.GetComponent<Button>().targetGraphic);
        var jackState = s.GM._stateWindow._jackState;
        Assert.True(jackState.gameObject.activeSelf);
        Assert.Same(sprite.sprite, jackState.sprite);

        // He drives it left and jumps with it.
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.4f);
        Host.SetAxis("Horizontal", 0);
        Assert.Equal(-2.4f, Body(s).x, 2);
        Assert.True(tenny._facingLeft);
        Host.Press("Jump");
        Host.Run(0.2f);
        Host.Release("Jump");
        Assert.True(Body(s).y > 2f);
        Host.Run(1.5f);
        Assert.True(tenny._isGrounded);
        Assert.Equal(0.5f, Body(s).y, 2);

        // The on-screen toynize button takes him out: Jack stands where the toy is, the toy is a toy again.
        float x = tenny.transform.position.x;
        Click(s.ToynizeButton);
        Host.Run(0.5f);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        Assert.True(s.Jack.gameObject.activeSelf);
        Assert.Equal(Toy.State.Normal, tenny._state);
        Assert.Equal("Tool_mother", tenny.transform.parent.name);
        Assert.Equal(LayerMask.NameToLayer("Toy"), tenny.gameObject.layer);
        Near(new Vector3(x, 0.5f, 0), tenny.transform.position);
        Near(new Vector3(x, 0f, 0), Body(s));
        Assert.False(s.FunctionButton.gameObject.activeSelf);
        Assert.False(jackState.gameObject.activeSelf);

        // A finger on the pad's Right: Jack walks past the block up to the drone; the block is the toy within
        // reach, but while the arrow points at the drone, the drone is the one.
        s.PadDown("Right");
        Host.Run(0.4f);
        Assert.True(s.Trigger._toys.Contains(block.gameObject));
        Host.Run(0.3f);
        Assert.Equal(2.5f, Body(s).x, 2);
        Assert.True(s.Trigger._toys.Contains(block.gameObject));
        Assert.Same(dron.gameObject, s.Trigger._target);
        Assert.True(dron.BorderCheck());
        Click(s.ToynizeButton);
        Host.Run(0.4f);
        s.PadUp("Right");
        Assert.Equal(PlayerController.State.GroundPos, s.Controller._state);
        Assert.Equal(PlatformToy.State.Possession, dron._state);
        Assert.Same(s.Controller.transform, dron.transform.parent);
        Assert.False(s.Jack.gameObject.activeSelf);
        Assert.False(dron.BorderCheck());

        // He flies it right to its end point, and gets off.
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.5f);
        Host.SetAxis("Horizontal", 0);
        Near(new Vector3(8f, 1f, 0), dron.transform.position);
        Host.Tap("Possession");
        Host.Step();
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        Assert.True(s.Jack.gameObject.activeSelf);
        Assert.Equal(PlatformToy.State.Normal, dron._state);
        Assert.Equal("Map_mother", dron.transform.parent.name);
        Assert.Equal(LayerMask.NameToLayer("PlatformToy"), dron.gameObject.layer);
        Assert.Equal(8f, Body(s).x, 2);
    }
}
