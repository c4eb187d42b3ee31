/*
 * Builds stage gimmicks as game-object hierarchies with their fields wired: moving platforms,
 * switches, shutters, pulley pans and a Sticky. It then checks their behaviour with xUnit tests.
 * Each test calls Host.Reset, then StageScene.Load with a build callback that places Jack and the
 * gimmicks under the stage's parents and stores them in locals. It then alternates simulated input
 * and time (Host.SetAxis, Tap, Run, Step) with assertions on positions, states, lights and sounds.
 * The builders create children in a fixed order, and the tests reach those children by GetChild
 * index. Reordering the Make calls therefore breaks the tests.
 */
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
        // The object is named after the concrete type, so a Shuttle is called
        // ShuttleMovingPlatform. Sprite, StartPoint and EndPoint are made in that order to become
        // children 0, 1 and 2.
        var go = Scenes.Make(typeof(T).Name, parent);
        go.layer = LayerMask.NameToLayer("Ground");
        go.AddComponent<BoxCollider2D>().size = size;
        var sprite = Scenes.Make<SpriteRenderer>("Sprite", go.transform).transform;
        Scenes.Make("StartPoint", go.transform);
        // EndPoint is placed locally, so the world target becomes an offset from the platform. For
        // example, at (0,1) and to (4,1) give (4,0). StartPoint keeps local zero, which lands on
        // at.
        Scenes.Make("EndPoint", go.transform).transform.localPosition = to - at;
        var p = go.AddComponent<T>();
        p._upperPoint = Scenes.Make("UpperPoint", sprite).transform;
        // Both points hang under Sprite, 0.02 beyond the box's faces. With height 0.5, UpperPoint
        // sits at +0.27 and BottomPoint at -0.27.
        p._upperPoint.localPosition = new Vector3(0, size.y / 2 + 0.02f, 0);
        p._bottomPoint = Scenes.Make("BottomPoint", sprite).transform;
        p._bottomPoint.localPosition = new Vector3(0, -size.y / 2 - 0.02f, 0);
        // The world position is set last, after every child's local offset has been fixed relative
        // to the platform's origin.
        go.transform.position = at;
        return p;
    }

    /// <summary>Jack walks that way (the Horizontal axis) for that long, then lets go.</summary>
    public static void Walk(float way, float seconds)
    {
        // A negative way walks left and zero stands still.
        Host.SetAxis("Horizontal", way);
        Host.Run(seconds);
        // The axis is released so the next steps of a test start with no input held.
        Host.SetAxis("Horizontal", 0);
    }

    /// <summary>
    /// A shuttle is a 4-wide platform of the given height (0.5 by default) at speed 2. In the first
    /// platform test it covers the 4 units from x 0 to x 4 in 2 seconds.
    /// </summary>
    public static ShuttleMovingPlatform Shuttle(Vector2 at, Vector2 to, Transform parent, float height = 0.5f)
    {
        var p = Platform<ShuttleMovingPlatform>(at, to, parent, new Vector2(4, height));
        p._speed = 2;
        return p;
    }

    /// <summary>A switch on the ground at x: a trigger pad with its button (child 0) and light (child 1).</summary>
    public static Switch Switch(float x, Transform parent)
    {
        // The switch object itself carries the trigger pad.
        var sw = Scenes.Make<Switch>("Switch", parent);
        var pad = sw.gameObject.AddComponent<BoxCollider2D>();
        pad.isTrigger = true;
        // The pad is 1.5 by 0.3, and the position set below lifts it 0.15, so it spans y 0 to 0.3
        // on the ground.
        pad.size = new Vector2(1.5f, 0.3f);
        Scenes.Make<SpriteRenderer>("Button", sw.transform).transform.localPosition = Vector3.zero;
        // Light is child 1 and is created with the false flag. The shutter test reads its
        // activeSelf by that index once Jack stands on the pad.
        Scenes.Make<SpriteRenderer>("Light", sw.transform, false);
        sw.transform.position = new Vector3(x, 0.15f, 0);
        return sw;
    }

    /// <summary>A shutter at x: its housing (Shutter_Top, with the hide and show zones) at 6, the body (its cube near its
    /// top, its bottom point) standing on the ground, opening up to 4; the wall from the housing down to the body's bottom.</summary>
    public static Shutter Shutter(float x, Transform parent, Shutter.SwitchType type, params Switch[] switches)
    {
        var shutter = Scenes.Make<Shutter>("Shutter", parent);
        var top = Scenes.Make<AudioSource>("Shutter_Top", shutter.transform).transform;
        // Both the shutter and its housing get a looping Shutter clip. The test expects the
        // shutter's own source to play while it rises and Shutter_Top's source while it comes
        // down.
        foreach (var sound in new[] { shutter.gameObject.AddComponent<AudioSource>(), top.GetComponent<AudioSource>() })
        {
            sound.clip = Scenes.Clip("Shutter");
            sound.loop = true;
        }
        // The housing sits 6 above the shutter's base.
        top.localPosition = new Vector3(0, 6, 0);
        // Top and Top2 are two trigger zones, both at the housing's origin.
        foreach (var zone in new[] { Scenes.Make<Shutter_Top>("Top", top).gameObject, Scenes.Make<Shutter_Top2>("Top2", top).gameObject })
        {
            zone.transform.localPosition = Vector3.zero;
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
        }
        // The body moves on a kinematic Rigidbody2D.
        shutter.Shutter_Body = Scenes.Make<Rigidbody2D>("Shutter_Body", shutter.transform).transform;
        shutter.Shutter_Body.GetComponent<Rigidbody2D>().isKinematic = true;
        // ShutterCube is the body's child 0, which the first shutter test fetches by GetChild(0).
        // It sits 4.8 up the body.
        var cube = Scenes.Make<MeshRenderer>("ShutterCube", shutter.Shutter_Body);
        cube.transform.localPosition = new Vector3(0, 4.8f, 0);
        var cubeBox = cube.gameObject.AddComponent<BoxCollider2D>();
        cubeBox.isTrigger = true;
        cubeBox.size = new Vector2(1, 0.4f);
        // The Shutter_Wall trigger is 1.2 by 1, offset 0.5, so it covers the body's local y from 0
        // to 1 at its lower edge.
        var edge = Scenes.Make<BoxCollider2D>("Shutter_Wall", shutter.Shutter_Body);
        edge.isTrigger = true;
        edge.size = new Vector2(1.2f, 1);
        edge.offset = new Vector2(0, 0.5f);
        edge.gameObject.AddComponent<Shutter_Wall>();
        shutter.Bottom_Point = Scenes.Make("Bottom_Point", shutter.Shutter_Body).transform;
        // Bottom_Point sits 0.02 under the body's origin, like the platforms' points just off
        // their faces.
        shutter.Bottom_Point.localPosition = new Vector3(0, -0.02f, 0);
        // Virtual_Collider is a trigger. It is also handed to the Shutter_Collider component on
        // the Ground-layer wall.
        shutter.Shutter_Collider = Scenes.Make<BoxCollider2D>("Virtual_Collider", shutter.transform).transform;
        shutter.Shutter_Collider.GetComponent<BoxCollider2D>().isTrigger = true;
        var wall = Scenes.Make<BoxCollider2D>("Shutter_Collider", shutter.transform);
        wall.gameObject.layer = LayerMask.NameToLayer("Ground");
        wall.gameObject.AddComponent<Shutter_Collider>().Virtual_Collider = shutter.Shutter_Collider;
        // Both the virtual trigger and the Ground wall start at the housing's height of 6.
        shutter.Shutter_Collider.localPosition = wall.transform.localPosition = new Vector3(0, 6, 0);
        shutter.Open_End_Point = Scenes.Make("Open_End_Point", shutter.transform).transform;
        // Open_End_Point is at 4, and the tests expect the open body to rest between y 4 and 4.06.
        shutter.Open_End_Point.localPosition = new Vector3(0, 4, 0);
        shutter.RedLight = Scenes.Make("RedLight", shutter.transform);
        // GreenLight is made with the false flag, and RedLight without it.
        shutter.GreenLight = Scenes.Make("GreenLight", shutter.transform, false);
        shutter.Shutter_Speed = 0.05f;
        shutter._switchtype = type;
        // The shutter keeps the switches' transforms. With no switches passed, params gives an
        // empty array and so does the conversion.
        shutter._switch = Array.ConvertAll(switches, sw => sw.transform);
        // The whole assembly is moved to x on the ground last, keeping every local offset above.
        shutter.transform.position = new Vector3(x, 0, 0);
        return shutter;
    }

    /// <summary>Two pulley pans (3 x 0.5, kinematic bodies) hung on one rope, of their own masses, each with its
    /// ring holder (Cloner) and its digits 0..9.</summary>
    public static Pulley[] Pulleys(Vector2 a, int massA, Vector2 b, int massB, Transform parent)
    {
        // Each pan is given the other as its partner, in both directions.
        var pans = new[] { Pan(a, massA, parent), Pan(b, massB, parent) };
        pans[0]._otherPulley = pans[1];
        pans[1]._otherPulley = pans[0];
        return pans;
    }

    /// <summary>
    /// A pan is a 3 by 0.5 platform whose end is its start: to equals at, so EndPoint's local
    /// position is zero.
    /// </summary>
    static Pulley Pan(Vector2 at, int mass, Transform parent)
    {
        var pan = Platform<Pulley>(at, at, parent, new Vector2(3, 0.5f));
        pan.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
        pan.gameObject.AddComponent<Animator>();
        pan._speed = 2;
        // The mass given here is the pan's own, before any rider.
        pan._mass = mass;
        pan._cloner = Scenes.Make("Cloner", pan.transform).transform;
        pan._cloner.localPosition = Vector3.zero;
        // The ten digit objects come after Sprite, StartPoint, EndPoint and Cloner among the pan's
        // children. Digit i sits at index i of _digitNumber.
        pan._digitNumber = new GameObject[10];
        for (int i = 0; i < 10; i++) pan._digitNumber[i] = Scenes.Make("Digit " + i, pan.transform);
        return pan;
    }

    /// <summary>A Sticky: Toys.Make with its platform, its edge, its face and arm sprites first under its Sprite,
    /// and its pressing parts.</summary>
    public static Sticky Sticky(Vector2 at, Transform parent)
    {
        // The Sticky's Sprite is its child 0, read back below.
        var sticky = Toys.Make<Sticky>("Sticky", at, parent, true);
        sticky.gameObject.AddComponent<EdgeCollider2D>();
        var sprite = sticky.transform.GetChild(0);
        Scenes.Make<SpriteRenderer>("Arm", sprite);
        // Setting each check's parent to null and back moves it to the end of Sprite's children.
        // The Arm just added therefore comes before GroundCheck, CeilingCheck and Stomp.
        foreach (var check in new[] { "GroundCheck", "CeilingCheck", "Stomp" })
        {
            var t = sprite.Find(check);
            t.SetParent(null);
            t.SetParent(sprite);
        }
        // Press_Body and Press_Arm are both made with the false flag.
        sticky.Press_Body = Scenes.Make("Press_Body", sticky.transform, false);
        sticky.Press_Arm = Scenes.Make("Press_Arm", sticky.transform, false);
        // Center is looked up by name among the Sticky's direct children.
        sticky.Center = sticky.transform.Find("Center");
        return sticky;
    }
}

// J19 Platforms and the rules they rest on.
public class PlatformTests
{
    /// <summary>
    /// Jack's position is read from his controller, which is the transform that gets parented to
    /// whatever carries him.
    /// </summary>
    static Vector3 At(StageParts s) { return s.Controller.transform.position; }

    [Fact]
    public void AShuttlePlatformCarriesJackToItsEndAndBack()
    {
        // Jack starts at y 3 over a shuttle centred at y 1 with height 0.5. Its top is at 1.25,
        // where he is expected to land.
        Host.Reset();
        ShuttleMovingPlatform p = null;
        var s = StageScene.Load(build: st =>
        {
            st.Locate.position = new Vector3(0, 3, 0);
            p = Gimmicks.Shuttle(new Vector2(0, 1), new Vector2(4, 1), st.Map);
        });
        Host.Run(0.5f);
        // Riding is shown by the controller being parented to the platform.
        Assert.Equal(p.transform, s.Controller.transform.parent);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(1.25f, At(s).y, 2);
        // dx is Jack's offset from the platform, so after it moves he can be checked to have kept
        // it.
        float dx = At(s).x - p.transform.position.x;

        // After 2 seconds in all at speed 2 the shuttle has gone from x 0 to its end at 4 and
        // turned towards its start.
        Host.Run(1.5f);
        Assert.Equal(4f, p.transform.position.x, 3);
        Assert.Equal(ShuttleMovingPlatform.State.StartPoint, p._currentGoingTo);
        // One more second back at speed 2 takes it from 4 to 2.
        Host.Run(1f);
        Assert.Equal(2f, p.transform.position.x, 1);
        Assert.Equal(p.transform.position.x + dx, At(s).x, 3);
        Assert.Equal(1.25f, At(s).y, 2);

        // He walks off its end and drops to the ground, his own again.
        Gimmicks.Walk(-1, 1f);
        // A controller not on any platform is parented to PreLoadPlayer.
        Assert.Equal("PreLoadPlayer", s.Controller.transform.parent.name);
        Assert.Equal(0f, At(s).y, 2);
        Assert.True(s.Jack._isGrounded);
    }

    // Dropped over a toy, Jack lands on its platform, which carries and weighs him.
    [Fact]
    public void JackStandsOnAToysPlatformWhichWeighsHim()
    {
        Host.Reset();
        Toy block = null;
        var s = StageScene.Load(build: st =>
        {
            // Jack drops from y 4 onto the toy made at the origin.
            st.Locate.position = new Vector3(0, 4, 0);
            block = Toys.Make<Toy>("Block", new Vector2(0, 0), st.Tools, true);
            st.GM.tools = new[] { block.gameObject };
        });
        // Jack's mass is set after loading. The toy's platform is then expected to report the same
        // 3 as its mass.
        s.Jack._mass = 3;
        Host.Run(1f);
        Assert.Same(block.GroundedTool.transform, s.Controller.transform.parent);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(1.6f, At(s).y, 2);             // the toy's top
        Assert.Equal(3, block.GroundedTool.GetMass());
    }

    // Dropped onto a toy, a dog stands on its platform and patrols right, off its edge: there it falls to the ground.
    [Fact]
    public void ADogWalkingOffAToysPlatformFalls()
    {
        Host.Reset();
        MonsterController dog = null;
        StageScene.Load(build: st =>
        {
            // Jack is put at x -10, clear of the toy and the dog.
            st.Locate.position = new Vector3(-10, 0, 0);
            var block = Toys.Make<Toy>("Block", new Vector2(0, 0), st.Tools, true);
            st.GM.tools = new[] { block.gameObject };
            // The dog is dropped from y 3, and it is expected to rest between y 1 and 1.6 on the
            // toy.
            dog = Monsters.Make<Dog>("Dog", new Vector2(0, 3), st.Monsters, 0.3f);
        });
        Host.Run(0.5f);
        Assert.True(dog.Body<Dog>()._isGrounded);
        Assert.InRange(dog.transform.position.y, 1f, 1.6f);
        Host.Run(0.8f);
        // By 1.3 seconds the dog is past x 1.5, off the toy, and down at ground level.
        Assert.True(dog.transform.position.x > 1.5f);
        Assert.Equal(0f, dog.transform.position.y, 2);
    }

    // Its platform takes a drone's shape and follows it as Jack flies it.
    [Fact]
    public void APlatformToysPlatformFollowsIt()
    {
        Host.Reset();
        Dron dron = null;
        PlatformOfPlatformToy top = null;
        var s = StageScene.Load(build: st =>
        {
            st.Locate.position = new Vector3(2.5f, 0, 0);
            dron = Toys.Drone(new Vector2(4, 2.6f), 4, 8, st.Tools);     // within his reach, clear of his head
            // The platform is made at (0,5) with to at zero, so its EndPoint offset is (0,-5).
            top = Gimmicks.Platform<PlatformOfPlatformToy>(new Vector2(0, 5), Vector2.zero, st.Tools, new Vector2(1, 1));
            top.gameObject.layer = LayerMask.NameToLayer("MonsterPlatform");
            // It starts on the MonsterPlatform layer as a trigger. Once it follows the drone, the
            // test expects a 2 by 0.5 box that is no longer a trigger.
            top.GetComponent<BoxCollider2D>().isTrigger = true;
            top._platformToy = dron.gameObject;
        });
        Host.Run(0.2f);
        // Possession is tapped after 0.2 seconds. Then Jack flies the drone right and becomes its
        // parent.
        Host.Tap("Possession");
        Host.Run(0.4f);
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.4f);
        Assert.Same(s.Controller.transform, dron.transform.parent);
        Assert.True(dron.transform.position.x > 5);
        Assert.Equal(dron.transform.position, top.transform.position);
        var box = top.GetComponent<BoxCollider2D>();
        Assert.Equal(new Vector2(2, 0.5f), box.size);
        Assert.False(box.isTrigger);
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
            // The shuttle goes down from y 6 towards y 2.
            p = Gimmicks.Shuttle(new Vector2(0, 6), new Vector2(0, 2), st.Map);
            // The blocking toy is 2 high at y 3, so its top is at 4.
            if (blocked) StageScene.Box("Toy", new Vector2(0, 3), new Vector2(1, 2), "Platform", st.Tools);
        });
        // At most 150 frames are stepped, stopping as soon as the shuttle heads back to its start.
        for (int i = 0; i < 150 && p._currentGoingTo == ShuttleMovingPlatform.State.EndPoint; i++) Host.Step();
        Assert.Equal(ShuttleMovingPlatform.State.StartPoint, p._currentGoingTo);
        // Unblocked, it turns at its end, y 2. Blocked, it turns at 4.27, where its bottom point
        // (0.27 below its centre) meets the toy's top at 4.
        Assert.Equal(lowest, p.transform.position.y, 1);
        Host.Run(0.5f);
        // Half a second at speed 2 takes it up 1.
        Assert.Equal(lowest + 1f, p.transform.position.y, 1);
    }

    [Fact]
    public void APlatformClosingOnJackFromTheSideHurtsHim()
    {
        Host.Reset();
        // A 2-high shuttle at y 1.5 spans y 0.5 to 2.5. It sweeps from x -3 towards x 6 through
        // Jack at the origin.
        var s = StageScene.Load(build: st => Gimmicks.Shuttle(new Vector2(-3, 1.5f), new Vector2(6, 1.5f), st.Map, 2f));
        Host.Run(0.2f);
        // Health is full at 0.2 seconds, then 0.9 with invincibility by 0.3 seconds.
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
            // StartPoint and EndPoint are placed by world position, from x 0 to x 6 at y 3.
            Scenes.Make("StartPoint", conveyor.transform).transform.position = new Vector3(0, 3, 0);
            Scenes.Make("EndPoint", conveyor.transform).transform.position = new Vector3(6, 3, 0);
            // Both platforms are conveyor children and start 3 apart, at x 0 and x 3.
            a = Gimmicks.Platform<MovingPlatform>(new Vector2(0, 3), Vector2.zero, conveyor.transform, new Vector2(2, 0.5f));
            b = Gimmicks.Platform<MovingPlatform>(new Vector2(3, 3), Vector2.zero, conveyor.transform, new Vector2(2, 0.5f));
            conveyor._platforms = new[] { a, b };
            conveyor._speed = 2;
        });
        Host.Run(0.5f);
        // Jack, dropped from (3,5), lands on b. After 0.5 seconds at speed 2 each platform has
        // moved 1.
        Assert.Equal(b.transform, s.Controller.transform.parent);
        Assert.Equal(4f, b.transform.position.x, 3);
        Assert.Equal(1f, a.transform.position.x, 3);

        Host.Run(1f);
        // b reaches x 6 at 1.5 seconds and restarts from x 0, while a has moved from 1 to 3. Jack
        // is left behind with no platform and falls to the ground.
        Assert.Equal(0f, b.transform.position.x, 3);        // at the end, back to the start
        Assert.Equal(3f, a.transform.position.x, 3);
        Assert.Equal("PreLoadPlayer", s.Controller.transform.parent.name);
        Host.Run(1f);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(0f, At(s).y, 2);
    }
}

// J20 Switches and shutters, and the AND / OR rule.
public class ShutterTests
{
    static Vector3 At(StageParts s) { return s.Controller.transform.position; }

    [Fact]
    public void JackOnTheSwitchOpensTheShutterAndItShutsBehindHim()
    {
        Host.Reset();
        Switch sw = null;
        Shutter shutter = null;
        var s = StageScene.Load(build: st =>
        {
            // The switch at x 2 stands between Jack and the shutter at x 5.
            sw = Gimmicks.Switch(2, st.Map);
            shutter = Gimmicks.Shutter(5, st.Map, Shutter.SwitchType.OR, sw);
        });
        var cube = shutter.Shutter_Body.GetChild(0).GetComponent<MeshRenderer>();
        // For the first 3 seconds the shutter shows itself: it goes up, then comes down to rest
        // with both lights off.
        Host.Run(3f);         // it shows itself: up, then down to the ground
        Assert.InRange(shutter.Shutter_Body.position.y, 0f, 0.12f);
        Assert.False(shutter.RedLight.activeSelf || shutter.GreenLight.activeSelf);
        Assert.True(cube.enabled);

        // He steps onto the switch: it lights, and the shutter rises to its top, green, with its sound.
        Gimmicks.Walk(1, 0.18f);
        Host.Run(0.1f);
        Assert.True(sw.SwitchOn);
        Assert.True(sw.transform.GetChild(1).gameObject.activeSelf);
        Assert.True(shutter.Opened);
        Assert.True(shutter.GreenLight.activeSelf);
        Assert.False(shutter.RedLight.activeSelf);
        Assert.True(shutter.GetComponent<AudioSource>().isPlaying);
        // After 2 seconds the body is at the 4 of Open_End_Point, its sound has stopped and its
        // cube is hidden.
        Host.Run(2f);
        Assert.InRange(shutter.Shutter_Body.position.y, 4f, 4.06f);
        Assert.False(shutter.GetComponent<AudioSource>().isPlaying);
        Assert.False(cube.enabled);

        // He passes under it; off the switch, it comes down behind him, red, and stops him going back.
        Gimmicks.Walk(1, 0.4f);
        Assert.True(At(s).x > 6);
        Assert.False(sw.SwitchOn);
        Assert.False(shutter.Opened);
        Assert.True(shutter.RedLight.activeSelf);
        Assert.True(shutter.transform.Find("Shutter_Top").GetComponent<AudioSource>().isPlaying);
        Host.Run(2f);
        Assert.InRange(shutter.Shutter_Body.position.y, 0f, 0.12f);
        Assert.False(shutter.RedLight.activeSelf);
        Assert.True(cube.enabled);
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.5f);
        // Walking back left, he is held at x 6 by the closed shutter.
        Assert.Equal(6f, At(s).x, 2);
    }

    // A Sticky stuck at its side lets go as the shutter's edge passes it.
    [Fact]
    public void TheShutterMakesAStuckStickyLetGo()
    {
        Host.Reset();
        Sticky sticky = null;
        StageScene.Load(build: st =>
        {
            // The shutter has no switches, so it only runs its showing.
            Gimmicks.Shutter(5, st.Map, Shutter.SwitchType.OR);
            sticky = Gimmicks.Sticky(new Vector2(6, 3), st.Tools);
            // The Sticky at (6,3) starts pressed, and the test expects it released between 0.1 and
            // 0.3 seconds.
            sticky._isPressure = true;
        });
        Host.Run(0.1f);
        Assert.True(sticky._isPressure);
        Host.Run(0.2f);
        Assert.False(sticky._isPressure);
    }

    // AND needs every switch pressed, OR any one: Jack stands on the first, a crate on the second.
    [Theory]
    [InlineData(Shutter.SwitchType.AND, true, false, false)]
    [InlineData(Shutter.SwitchType.AND, true, true, true)]
    [InlineData(Shutter.SwitchType.OR, true, false, true)]
    [InlineData(Shutter.SwitchType.OR, false, false, false)]
    public void TheShutterOpensWhenItsSwitchesAllowIt(Shutter.SwitchType type, bool jack, bool crate, bool opens)
    {
        Host.Reset();
        Shutter shutter = null;
        StageScene.Load(build: st =>
        {
            // When Jack is not to stand on the first switch, he starts at x -6, away from it.
            if (!jack) st.Locate.position = new Vector3(-6, 0, 0);
            // The switches are at x 0, where Jack starts, and at x 8. The shutter is far off at x
            // 20.
            shutter = Gimmicks.Shutter(20, st.Map, type, Gimmicks.Switch(0, st.Map), Gimmicks.Switch(8, st.Map));
            // The 1 by 1 crate centred at y 0.5 rests on the second switch.
            if (crate) StageScene.Box("Crate", new Vector2(8, 0.5f), new Vector2(1, 1), "Default", st.Map).AddComponent<Rigidbody2D>();
        });
        Host.Run(5f);
        Assert.Equal(opens, shutter.Opened);
        // After 5 seconds an open shutter is above 4 and a closed one is back down below 0.12.
        Assert.Equal(opens, shutter.Shutter_Body.position.y > 4f);
        Assert.Equal(!opens, shutter.Shutter_Body.position.y < 0.12f);
    }
}

// J21 Pulley, and its balance.
public class PulleyTests
{
    /// <summary>
    /// Returns the index of the first active digit, or -1 if none is active.
    /// </summary>
    static int Shown(Pulley pan) { return Array.FindIndex(pan._digitNumber, d => d.activeSelf); }

    [Fact]
    public void JacksWeightBringsHisPanDownAndTheRopeGoesOverToTheOther()
    {
        Host.Reset();
        Pulley[] pans = null;
        Transform ring = null;
        var s = StageScene.Load(build: st =>
        {
            // Jack starts at y 2.3, just over pan A's top at 2.25.
            st.Locate.position = new Vector3(0, 2.3f, 0);
            pans = Gimmicks.Pulleys(new Vector2(0, 2), 1, new Vector2(8, 2), 2, st.Map);
            // The ring is a small trigger made under pan A's Cloner, at (0,5).
            ring = StageScene.Box("Ring", new Vector2(0, 5), new Vector2(0.3f, 0.3f), "Default", pans[0]._cloner).transform;
            ring.GetComponent<BoxCollider2D>().isTrigger = true;
            var top = StageScene.Box("PulleyTop", new Vector2(0, 6), new Vector2(1, 1), "Default", st.Map);
            top.GetComponent<BoxCollider2D>().isTrigger = true;
            // PulleyTop is a trigger at (0,6) whose script is given pan A.
            top.AddComponent<PulleyTopScript>()._pulley = pans[0];
        });
        s.Jack._mass = 3;
        Host.Run(2f);
        Assert.Equal(pans[0].transform, s.Controller.transform.parent);
        Assert.True(pans[0].IsAttahced());
        // Pan A shows 4, its own 1 plus Jack's 3, and pan B shows its 2.
        Assert.Equal(4, Shown(pans[0]));
        Assert.Equal(2, Shown(pans[1]));
        Assert.InRange(pans[0].transform.position.y, 0.25f, 0.35f);
        // The heights of the two pans always add up to the starting 2 plus 2, so the rope keeps
        // its length.
        Assert.Equal(4f - pans[0].transform.position.y, pans[1].transform.position.y, 3);

        // He steps off: the heavier pan, the other one now, comes down, and its rope's ring goes over the top to it.
        Gimmicks.Walk(-1, 0.3f);
        Assert.Equal("PreLoadPlayer", s.Controller.transform.parent.name);
        // Once he is off, pan A shows only its own 1, lighter than pan B's 2.
        Assert.Equal(1, Shown(pans[0]));
        Host.Run(2f);
        Assert.InRange(pans[1].transform.position.y, 0.25f, 0.35f);
        Assert.Equal(4f - pans[1].transform.position.y, pans[0].transform.position.y, 3);
        // By then the ring has moved under pan B's Cloner.
        Assert.Equal(pans[1]._cloner, ring.parent);
        Assert.Equal(9f, ring.localPosition.y);
    }

    // The heavier pan goes down; at equal masses a heavy pan does, unless the other outweighs it.
    [Theory]
    [InlineData(1, 2, false, 5f)]
    [InlineData(2, 2, false, 3f)]
    [InlineData(2, 2, true, 1f)]
    [InlineData(1, 2, true, 5f)]
    public void TheHeavierPanGoesDown(int massA, int massB, bool heavyA, float aAfter)
    {
        Host.Reset();
        Pulley[] pans = null;
        StageScene.Load(build: st =>
        {
            // Jack is put at x -6, on neither pan.
            st.Locate.position = new Vector3(-6, 0, 0);
            pans = Gimmicks.Pulleys(new Vector2(0, 3), massA, new Vector2(8, 3), massB, st.Map);
            pans[0]._isHeavy = heavyA;
        });
        Host.Run(1f);
        // Both pans start at y 3, and a pan moves 2 in the second. With masses 1 and 2, A rises to
        // 5 whether heavy or not. At equal masses A stays at 3 unless it is heavy, and then it
        // goes down to 1.
        Assert.Equal(aAfter, pans[0].transform.position.y, 1);      // (a heavy pan may take the first step)
        // The heights of the two pans always add up to 6.
        Assert.Equal(6f - pans[0].transform.position.y, pans[1].transform.position.y, 3);
    }
}

// J22 The other gimmicks.
public class GimmickEventTests
{
    static Vector3 At(StageParts s) { return s.Controller.transform.position; }

    static T Area<T>(string name, Vector2 at, Vector2 size, Transform parent) where T : Component
    {
        // Each area is a trigger box on the Default layer, with T added to the same object.
        var box = StageScene.Box(name, at, size, "Default", parent).GetComponent<BoxCollider2D>();
        box.isTrigger = true;
        return box.gameObject.AddComponent<T>();
    }

    [Fact]
    public void TheDoorSwingsOpenForJackAndShutsBehindHim()
    {
        Host.Reset();
        Door door = null;
        var s = StageScene.Load(build: st =>
        {
            door = Area<Door>("Door", new Vector2(3, 1.5f), new Vector2(0.5f, 3), st.Map);
            // The door is turned to 180 about y at the start.
            door.transform.localEulerAngles = new Vector3(0, 180, 0);
            door._audioSource = door.gameObject.AddComponent<AudioSource>();
            door._openEffectSound = Scenes.Clip("Open");
            door._closeEffectSound = Scenes.Clip("Close");
        });
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.6f);
        // 0.6 seconds into his walk right, the door stands at 90, and the Open clip plays.
        Assert.Equal(90f, door.transform.eulerAngles.y, 1);        // to -270, as he came from the left
        Assert.Equal("Open", door._audioSource.clip.name);
        Assert.True(door._audioSource.isPlaying);
        Host.Run(0.6f);
        // He has got 9 past the door, and its source has moved to the Close clip.
        Assert.True(At(s).x - 3 >= 9);
        Assert.Equal("Close", door._audioSource.clip.name);
        Host.SetAxis("Horizontal", 0);
        Host.Run(1.5f);
        // After 1.5 seconds of standing still, the door is back at 180.
        Assert.Equal(180f, door.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void TheBedBouncesJacksStomp()
    {
        Host.Reset();
        Bed bed = null;
        var s = StageScene.Load(build: st =>
        {
            // Jack drops from y 3 onto the bed, which spans y 0 to 1.
            st.Locate.position = new Vector3(0, 3, 0);
            bed = Area<Bed>("Bed", new Vector2(0, 0.5f), new Vector2(3, 1), st.Map);
            bed.gameObject.AddComponent<AudioSource>().clip = Scenes.Clip("Boing");
            Scenes.Make<SpriteRenderer>("Sprite", bed.transform);
        });
        // low tracks Jack's lowest height. high tracks his highest once he has been below 1.
        // squash tracks the largest x scale of the bed's sprite.
        float low = 3, high = 0, squash = 1;
        bool sound = false;
        for (int i = 0; i < 60; i++)
        {
            Host.Step();
            low = Math.Min(low, At(s).y);
            // Height is only counted after the dip, so the starting 3 cannot pass for a bounce.
            if (low < 1) high = Math.Max(high, At(s).y);
            squash = Math.Max(squash, bed.transform.GetChild(0).localScale.x);
            sound |= bed.GetComponent<AudioSource>().isPlaying;
        }
        Assert.InRange(low, 0.5f, 1f);          // the stomp's touch sends him up before he reaches the floor
        Assert.True(high > 3);
        Assert.True(sound);
        Assert.Equal(1.2f, squash, 2);
    }

    [Fact]
    public void NoToynizeButtonInsideANonToynizeArea()
    {
        Host.Reset();
        // The area is 4 wide at x 5, so it spans x 3 to 7.
        var s = StageScene.Load(build: st => Area<NonToynizeArea>("NonToynizeArea", new Vector2(5, 2), new Vector2(4, 4), st.Map));
        Host.SetAxis("Horizontal", 1);
        // Walking right from the origin, he is inside at 0.45 seconds and the button is hidden.
        // The later check relies on another 0.5 seconds taking him out past x 7.
        Host.Run(0.45f);
        Assert.False(s.ToynizeButton.gameObject.activeSelf);
        Host.Run(0.5f);
        Assert.True(s.ToynizeButton.gameObject.activeSelf);
    }

    // The lights come up to 3.3 while he is inside and go down to nothing after he leaves; the silhouettes
    // (with their sounds) appear and fade in to half, then fade out and go.
    [Fact]
    public void LightsAndSilhouettesFadeInAndOutAsJackComesAndGoes()
    {
        Host.Reset();
        LightEvent lights = null;
        SilhouetteEvent show = null;
        var s = StageScene.Load(build: st =>
        {
            // The light and silhouette areas share one place, x 3 to 5.
            lights = Area<LightEvent>("LightEvent", new Vector2(4, 2), new Vector2(2, 4), st.Map);
            var group = Scenes.Make("Lights", lights.transform).transform;
            // Both Lights go under the group that is LightEvent's child 0. The test reads the
            // second one.
            for (int i = 0; i < 2; i++) Scenes.Make<Light>("Light", group);
            show = Area<SilhouetteEvent>("SilhouetteEvent", new Vector2(4, 2), new Vector2(2, 4), st.Map);
            var figures = Scenes.Make("Silhouettes", show.transform).transform;
            // Every figure starts fully transparent.
            for (int i = 0; i < 2; i++) Scenes.Make<SpriteRenderer>("Figure", figures).color = new Color(0, 0, 0, 0);
            figures.GetChild(0).gameObject.AddComponent<AudioSource>().clip = Scenes.Clip("Whisper");
            // This Lights group is the silhouette event's child 1. Its single light is read later
            // by GetChild(1).GetChild(0).
            Scenes.Make<Light>("Light", Scenes.Make("Lights", show.transform).transform);
            show._audioSource = new[] { show.gameObject.AddComponent<AudioSource>() };
            show._audioSource[0].clip = Scenes.Clip("Music");
        });
        Light light = lights.transform.GetChild(0).GetChild(1).GetComponent<Light>();
        // The figure checked is the second under Silhouettes. The whisper sound is on the first.
        Transform figure = show.transform.GetChild(0).GetChild(1);
        Assert.Equal(0f, light.intensity);
        Assert.False(figure.gameObject.activeSelf);

        // In 0.3 seconds Jack reaches the areas: the figures show, and both the whisper and the
        // music play.
        Gimmicks.Walk(1, 0.3f);
        Assert.True(figure.gameObject.activeSelf);
        Assert.True(show.transform.GetChild(0).GetChild(0).GetComponent<AudioSource>().isPlaying);
        Assert.True(show._audioSource[0].isPlaying);
        Host.Run(1f);
        Assert.InRange(light.intensity, 3.3f, 3.6f);           // (his circle and his box each start it)
        Assert.InRange(show.transform.GetChild(1).GetChild(0).GetComponent<Light>().intensity, 3.3f, 3.6f);
        Assert.InRange(figure.GetComponent<SpriteRenderer>().color.a, 0.5f, 0.7f);

        Gimmicks.Walk(1, 0.4f);
        Host.Run(1f);
        // Once he has left, the lights are at 0 and the figure is hidden with alpha at or below 0.
        Assert.Equal(0f, light.intensity);
        Assert.False(figure.gameObject.activeSelf);
        Assert.True(figure.GetComponent<SpriteRenderer>().color.a <= 0);
    }

    [Fact]
    public void TheWallpaperIsTiledOverItsArea()
    {
        Host.Reset();
        Transform clones = null;
        GameObject paper = null;
        StageScene.Load(build: st =>
        {
            var wall = Scenes.Make<WallPaperRepeat>("WallPaperRepeat", st.Map);
            wall.WallPaper = paper = Scenes.Make<SpriteRenderer>("WallPaper", wall.transform).gameObject;
            paper.GetComponent<SpriteRenderer>().sprite = new Sprite();
            // The tile is 2 wide by 1 tall.
            Host.SetSpriteSize(paper.GetComponent<SpriteRenderer>().sprite, new Vector2(2, 1));
            // TopLeft at (-1,5) and BottomRight at (4.5,2.5) set a 5.5 by 2.5 area.
            wall.Clones = clones = Scenes.Make("Clones", wall.transform).transform;
            (wall.TopLeft = Scenes.Make("TopLeft", wall.transform).transform).position = new Vector3(-1, 5, 0);
            (wall.BottomRight = Scenes.Make("BottomRight", wall.transform).transform).position = new Vector3(4.5f, 2.5f, 0);
        });
        // The original paper is hidden, with tiles as Clones' children. The first tile is centred
        // half a tile in from the top left: (-1+1, 5-0.5) = (0,4.5). The third is two widths
        // right, at x 4. The ninth is two heights down, at y 2.5.
        Assert.False(paper.activeSelf);
        Assert.Equal(9, clones.childCount);          // 3 across (5.5 / 2) by 3 down (2.5 / 1), from the top left
        Assert.Equal(new Vector3(0, 4.5f, 0), clones.GetChild(0).position);
        Assert.Equal(new Vector3(4, 4.5f, 0), clones.GetChild(2).position);
        Assert.Equal(new Vector3(4, 2.5f, 0), clones.GetChild(8).position);
        Assert.True(clones.GetChild(8).gameObject.activeSelf);
    }

    // Up at the stair: Jack walks past the door, it opens, he comes back into it and is through at the far side,
    // Corny with him; the stair's ChangeBGM fades the music over to the stair's.
    [Fact]
    public void UpAtTheStairTakesJackAndCornyThroughTheDoorAndChangesTheMusic()
    {
        Host.Reset();
        Stair stair = null;
        var s = StageScene.Load(build: st =>
        {
            // The stair area is 2 by 3 at the origin, and its teleport point is at x 20.
            stair = Area<Stair>("Stair", new Vector2(0, 1.5f), new Vector2(2, 3), st.Map);
            stair.Door = Scenes.Make("Door", stair.transform).transform;
            stair.Door_Center = Scenes.Make("Door_Center", stair.transform).transform;
            stair.Teleport_Point = Scenes.Make("Teleport_Point", stair.transform).transform;
            stair.Teleport_Point.position = new Vector3(20, 0, 0);
            // PressB is made with the false flag, and the test expects it shown while Jack stands
            // in the area.
            stair.PressB = Scenes.Make("PressB", stair.transform, false);
            (stair._audioSource = stair.gameObject.AddComponent<AudioSource>()).clip = Scenes.Clip("Door");
            // A stair-flagged ChangeBGM shares the stair's area and holds the Upstairs clip.
            var bgm = Area<ChangeBGM>("ChangeBGM", new Vector2(0, 1.5f), new Vector2(2, 3), st.Map);
            bgm._isStair = true;
            bgm._changeBGM = Scenes.Clip("Upstairs");
        });
        // The starting volume is kept to check that the music comes back to it after the change.
        float volume = s.Bgm.volume;
        Host.Run(0.5f);
        Assert.True(stair.PressB.activeSelf);             // the hint blinks while he stands there
        Host.SetAxis("Vertical", 1);
        // Up is held for two steps only. After that the stair stops taking input and Jack waits.
        Host.Step(2);
        Host.SetAxis("Vertical", 0);
        Assert.False(stair.GetCanPlay());
        Assert.Equal(PlayerController.State.Wait, s.Controller._state);
        Host.Run(0.8f);
        Assert.True(stair.Door.eulerAngles.y > 0);
        Host.Run(2.5f);
        Assert.True(stair.GetCanPlay());
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        // After the door has turned, Jack and his pet are at the teleport point's x of 20, at z 0
        // and scale one. The fade is off and the door is back at 0.
        Assert.Equal(20f, At(s).x, 2);
        Assert.Equal(20f, s.Pet.transform.position.x, 2);
        Assert.Equal(0f, At(s).z, 3);
        Assert.Equal(Vector3.one, s.Jack.transform.localScale);
        Assert.False(s.Camera.transform.Find("FadeOutAlpha").gameObject.activeSelf);
        Assert.Equal(0f, stair.Door.localEulerAngles.y);
        Host.Run(2.5f);
        Assert.Equal("Upstairs", s.Bgm.clip.name);
        Assert.Equal(volume, s.Bgm.volume);
    }

    // Through a ChangeBGM gate the music becomes that of the side he comes out on.
    [Theory]
    [InlineData(1f, "Next")]
    [InlineData(-1f, "Prev")]
    public void TheMusicIsThatOfTheSideJackLeavesOn(float way, string music)
    {
        Host.Reset();
        var s = StageScene.Load(build: st =>
        {
            // Jack starts 3 units on the far side of the gate from where he walks: x -3 to walk
            // right, x 3 to walk left.
            st.Locate.position = new Vector3(-3 * way, 0, 0);
            var gate = Area<ChangeBGM>("ChangeBGM", new Vector2(0, 1.5f), new Vector2(1, 3), st.Map);
            gate._prevBGM = Scenes.Clip("Prev");
            gate._changeBGM = Scenes.Clip("Next");
        });
        Host.SetAxis("Horizontal", way);
        // 0.6 seconds of walking takes him through the 1-wide gate. The fade then gets 2.5 seconds
        // to finish.
        Host.Run(0.6f);
        Host.SetAxis("Horizontal", 0);
        Host.Run(2.5f);
        Assert.Equal(music, s.Bgm.clip.name);
    }

    // The wheel turns its rooms; Sticky, driven by Jack against a room, marks it, and leaving it starts the wheel.
    [Fact]
    public void TheFerrisWheelTurnsAndMarksTheRoomStickyTouches()
    {
        Host.Reset();
        FerrisWheel wheel = null;
        Sticky sticky = null;
        var s = StageScene.Load(build: st =>
        {
            // Sticky at (1,0) is listed as a tool, so Jack can possess it.
            sticky = Gimmicks.Sticky(new Vector2(1, 0), st.Tools);
            st.GM.tools = new[] { sticky.gameObject };
            wheel = Scenes.Make<FerrisWheel>("FerrisWheel", st.Map);
            // The one room, Red, is a Ground box on the wheel at its local (0,1). It is the
            // wheel's only room.
            var room = StageScene.Box("Red", new Vector2(0, 1), new Vector2(1, 2), "Ground", wheel.transform).AddComponent<FerrisWheelRoom>();
            room._ferrisWheel = wheel;
            wheel._room = new[] { room.gameObject };
            wheel._currentState = FerrisWheel.State.Null;
            // The wheel is placed at x 4, three past the Sticky.
            wheel.transform.position = new Vector3(4, 0, 0);
        });
        Host.Run(1f);
        // In 1 second the wheel turns to 10 degrees, and the room carries the same local angle.
        Assert.Equal(10f, wheel.transform.eulerAngles.z, 1);
        Assert.Equal(10f, wheel._room[0].transform.localEulerAngles.z, 1);
        // A stopped wheel holds its 10 degrees through the next 5 steps.
        wheel._room[0].GetComponent<FerrisWheelRoom>().StopFerrisWheel();
        Host.Step(5);
        Assert.Equal(10f, wheel.transform.eulerAngles.z, 1);

        Host.Tap("Possession");
        Host.Run(0.4f);
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.5f);
        // Driven right into the room, the Sticky marks it Red. Backing away clears the mark to
        // Null.
        Assert.Equal(FerrisWheel.State.Red, wheel._currentState);
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.3f);
        Assert.Equal(FerrisWheel.State.Null, wheel._currentState);
        float z = wheel.transform.eulerAngles.z;
        Host.Step(5);
        // Once restarted, the wheel turns 1 degree in 5 steps.
        Assert.Equal(z + 1, wheel.transform.eulerAngles.z, 1);
    }
}
