using System;
using StandIn;
using UnityEngine;
using Xunit;

// J19-J22: the stage gimmicks, built into a stage as its scene file holds them.
public static class Gimmicks
{
    /// <summary>A moving platform of type T (layer Ground, a box of <paramref name="size"/> centred at <paramref name="at"/>):
    /// children 0 Sprite (with the upper and bottom points just off its faces), 1 StartPoint (at), 2 EndPoint (to).</summary>
    public static T Platform<T>(Vector2 at, Vector2 to, Transform parent, Vector2 size) where T : MovingPlatform
    {
        var go = Scenes.Make(typeof(T).Name, parent);
        go.layer = LayerMask.NameToLayer("Ground");
        go.AddComponent<BoxCollider2D>().size = size;
        var sprite = Scenes.Make<SpriteRenderer>("Sprite", go.transform).transform;
        Scenes.Make("StartPoint", go.transform);
        Scenes.Make("EndPoint", go.transform).transform.localPosition = to - at;
        var p = go.AddComponent<T>();
        p._upperPoint = Scenes.Make("UpperPoint", sprite).transform;
        p._upperPoint.localPosition = new Vector3(0, size.y / 2 + 0.02f, 0);
        p._bottomPoint = Scenes.Make("BottomPoint", sprite).transform;
        p._bottomPoint.localPosition = new Vector3(0, -size.y / 2 - 0.02f, 0);
        go.transform.position = at;
        return p;
    }

    public static ShuttleMovingPlatform Shuttle(Vector2 at, Vector2 to, Transform parent, float height = 0.5f)
    {
        var p = Platform<ShuttleMovingPlatform>(at, to, parent, new Vector2(4, height));
        p._speed = 2;
        return p;
    }
}

// J19 Platforms and the rules they rest on.
public class PlatformTests
{
    static Vector3 At(StageParts s) { return s.Controller.transform.position; }

    [Fact]
    public void AShuttlePlatformCarriesJackToItsEndAndBack()
    {
        Host.Reset();
        ShuttleMovingPlatform p = null;
        var s = StageScene.Load(build: st =>
        {
            st.Locate.position = new Vector3(0, 3, 0);
            p = Gimmicks.Shuttle(new Vector2(0, 1), new Vector2(4, 1), st.Map);
        });
        Host.Run(0.5f);
        Assert.Equal(p.transform, s.Controller.transform.parent);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(1.25f, At(s).y, 2);
        float dx = At(s).x - p.transform.position.x;

        Host.Run(1.5f);
        Assert.Equal(4f, p.transform.position.x, 3);
        Assert.Equal(ShuttleMovingPlatform.State.StartPoint, p._currentGoingTo);
        Host.Run(1f);
        Assert.Equal(2f, p.transform.position.x, 1);
        Assert.Equal(p.transform.position.x + dx, At(s).x, 3);
        Assert.Equal(1.25f, At(s).y, 2);

        // He walks off its end and drops to the ground, his own again.
        Host.SetAxis("Horizontal", -1);
        Host.Run(1f);
        Host.SetAxis("Horizontal", 0);
        Assert.Equal("PreLoadPlayer", s.Controller.transform.parent.name);
        Assert.Equal(0f, At(s).y, 2);
        Assert.True(s.Jack._isGrounded);
        Host.Run(0.5f);
        Assert.Equal(0f, At(s).y, 2);
    }

    // Going down onto a toy (layer Platform) it turns back up; with nothing under it, it goes the whole way.
    [Theory]
    [InlineData(false, 2f)]
    [InlineData(true, 4.27f)]
    public void AShuttleTurnsBackWhenBlocked(bool blocked, float lowest)
    {
        Host.Reset();
        ShuttleMovingPlatform p = null;
        StageScene.Load(build: st =>
        {
            p = Gimmicks.Shuttle(new Vector2(0, 6), new Vector2(0, 2), st.Map);
            if (blocked) StageScene.Box("Toy", new Vector2(0, 3), new Vector2(1, 2), "Platform", st.Tools);
        });
        for (int i = 0; i < 150 && p._currentGoingTo == ShuttleMovingPlatform.State.EndPoint; i++) Host.Step();
        Assert.Equal(ShuttleMovingPlatform.State.StartPoint, p._currentGoingTo);
        Assert.Equal(lowest, p.transform.position.y, 1);
        Host.Run(0.5f);
        Assert.Equal(lowest + 1f, p.transform.position.y, 1);
    }

    [Fact]
    public void APlatformClosingOnJackFromTheSideHurtsHim()
    {
        Host.Reset();
        var s = StageScene.Load(build: st => Gimmicks.Shuttle(new Vector2(-3, 1.5f), new Vector2(6, 1.5f), st.Map, 2f));
        Host.Run(0.2f);
        Assert.Equal(1f, s.GM._sliderHealth.value);
        Host.Run(0.1f);
        Assert.Equal(0.9f, s.GM._sliderHealth.value, 3);
        Assert.True(s.Jack.GetIsIvincible());
    }

    // A conveyor: its platforms go from start to end, where each drops its riders and starts again.
    [Fact]
    public void AOneSidePlatformSendsItsPlatformsFromStartToEndAndBack()
    {
        Host.Reset();
        MovingPlatform a = null, b = null;
        OneSideMovingPlatform conveyor = null;
        var s = StageScene.Load(build: st =>
        {
            st.Locate.position = new Vector3(3, 5, 0);
            conveyor = Scenes.Make<OneSideMovingPlatform>("OneSideMovingPlatform", st.Map);
            Scenes.Make("Sprite", conveyor.transform);
            Scenes.Make("StartPoint", conveyor.transform).transform.position = new Vector3(0, 3, 0);
            Scenes.Make("EndPoint", conveyor.transform).transform.position = new Vector3(6, 3, 0);
            a = Gimmicks.Platform<MovingPlatform>(new Vector2(0, 3), Vector2.zero, conveyor.transform, new Vector2(2, 0.5f));
            b = Gimmicks.Platform<MovingPlatform>(new Vector2(3, 3), Vector2.zero, conveyor.transform, new Vector2(2, 0.5f));
            conveyor._platforms = new[] { a, b };
            conveyor._speed = 2;
        });
        Host.Run(0.5f);
        Assert.Equal(b.transform, s.Controller.transform.parent);
        Assert.Equal(4f, b.transform.position.x, 3);
        Assert.Equal(1f, a.transform.position.x, 3);

        Host.Run(1f);
        Assert.Equal(0f, b.transform.position.x, 3);        // at the end, back to the start
        Assert.Equal(3f, a.transform.position.x, 3);
        Assert.Equal("PreLoadPlayer", s.Controller.transform.parent.name);
        Host.Run(1f);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(0f, At(s).y, 2);
    }
}
