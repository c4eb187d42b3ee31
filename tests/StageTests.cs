using StandIn;
using UnityEngine;
using Xunit;

// J8 Stage start and J9 Jack runs and jumps, from the stage's start.
public class StageTests
{
    [Fact]
    public void TheStageStartsWithJackAndCornyAtLocatePlayer()
    {
        Host.Reset();
        PlayerPrefs.SetFloat("SliderMusic", 0.4f);
        PlayerPrefs.SetFloat("SliderEffectSound", 0.7f);
        // The banner is shown first so the test can check that the stage hides it (BannerShown is
        // false at the end).
        AdsManager.Instance.ShowBannerAds();        // the stage select shows it while the stage loads
        var s = StageScene.Load("Ep1_stage1", st =>
        {
            st.Locate.position = new Vector3(5, 0, 0);
            st.Locate.localEulerAngles = new Vector3(0, 180, 0);
        });
        // One more step lets Start run; the checks below depend on it.
        Host.Step();

        Assert.Equal(5f, s.Controller.transform.position.x, 3);
        Assert.Equal(0f, s.Controller.transform.position.y, 2);
        Assert.Equal(5f, s.Pet.transform.position.x, 3);
        Assert.False(s.Jack._facingLeft);
        Assert.False(s.Corny._facingLeft);
        // A Locate turn of 180 makes Jack face right, with y kept at 180.
        Assert.Equal(180f, s.Jack.transform.eulerAngles.y, 3);
        Assert.False(s.Locate.gameObject.activeSelf);
        // The camera follows at (0, 2.5, -12) from Jack.
        Assert.Equal(s.Controller.transform.position + new Vector3(0, 2.5f, -12), s.Camera.transform.position);

        Assert.Equal(0.4f, s.Bgm.volume);
        Assert.Equal(0.4f, s.GM._sliderMusic.value);
        Assert.Equal(0.7f, s.GM._sliderEffectSound.value);
        Assert.Equal(0.7f, s.Jack._audioSource.volume);
        var wave = s.Controller.transform.Find("Effects/Toynize Effect");
        Assert.Equal(0.7f, wave.GetComponent<AudioSource>().volume);
        Assert.False(wave.gameObject.activeSelf);

        Assert.Equal("Ep1_stage1 BGM", s.Bgm.clip.name);
        Assert.True(s.Bgm.isPlaying);
        Assert.False(Host.BannerShown);
        // The Controller's parent is PreLoadPlayer, so this checks the kept Toynize Trigger.
        Assert.True(s.Controller.transform.parent.GetComponent<Transform>().Find("Toynize Trigger").gameObject.activeSelf);
    }
}

// J9 and the rules it rests on: grounding (PlayerGroundCheck), the jump, facing.
public class RunAndJumpTests
{
    static Vector3 At(StageParts s) { return s.Controller.transform.position; }

    [Fact]
    public void JackRunsAndJumpsByTheKeysAndThePad()
    {
        Host.Reset();
        var s = StageScene.Load(build: st => StageScene.Box("Wall", new Vector2(8, 2), new Vector2(1, 4), parent: st.Map));
        Host.Run(0.1f);
        Assert.True(s.Jack._isGrounded);

        // The keys: he runs right and turns to face it, jumps, lands, and the wall stops him.
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.2f);
        // At the run speed of 11 (see HeFacesTheWayHeWalks), 0.2 s comes to about 2.2.
        Assert.InRange(At(s).x, 1.5f, 2.5f);
        Assert.False(s.Jack._facingLeft);
        Assert.Equal(180f, s.Jack.transform.eulerAngles.y, 3);
        Host.Press("Jump");
        Host.Run(0.2f);
        Host.Release("Jump");
        Assert.False(s.Jack._isGrounded);
        Assert.InRange(At(s).y, 1.5f, 3f);
        Host.Run(1.5f);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(0f, At(s).y, 2);
        // The wall at x 8, 1 wide, has its face at 7.5, and 7.5 less a half width of 0.5 gives 7.
        Assert.Equal(7f, At(s).x, 2);              // the wall's face, less his half width
        Host.SetAxis("Horizontal", 0);

        // The pad: a finger on Left, slid onto Right, lifted; then the jump button.
        s.PadDown("Left");
        Host.Run(0.2f);
        // From 7, 0.2 s to the left at 11 comes to about 4.8.
        Assert.InRange(At(s).x, 4.5f, 5.5f);
        Assert.True(s.Jack._facingLeft);
        s.PadEnter("Right");
        Host.Run(0.1f);
        Assert.False(s.Jack._facingLeft);
        Assert.InRange(At(s).x, 5.5f, 6.5f);
        s.PadUp("Right");
        // Two steps let the release take effect before x is sampled.
        Host.Step(2);
        float x = At(s).x;
        Host.Run(0.2f);
        // Unchanged x shows the lifted finger stopped him.
        Assert.Equal(x, At(s).x, 3);
        s.JumpButton.OnPointerDown(null);
        Host.Run(0.2f);
        s.JumpButton.OnPointerUp(null);
        Assert.InRange(At(s).y, 1.5f, 3f);
        Host.Run(1.5f);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(0f, At(s).y, 2);
    }

    // Dropped from above a ledge: a solid one holds him on its top, a trigger one lets him through to the ground.
    [Theory]
    [InlineData(false, 2f)]
    [InlineData(true, 0f)]
    public void HeLandsOnSolidGroundOnly(bool trigger, float landsAt)
    {
        Host.Reset();
        var s = StageScene.Load(build: st =>
        {
            st.Locate.position = new Vector3(0, 4, 0);
            // The ledge spans y 0..2, so a solid one holds him at 2. As a trigger it lets him fall
            // to the ground's 0.
            StageScene.Box("Ledge", new Vector2(0, 1), new Vector2(4, 2), parent: st.Map).GetComponent<BoxCollider2D>().isTrigger = trigger;
        });
        Assert.False(s.Jack._isGrounded);
        Host.Run(1f);

        Assert.True(s.Jack._isGrounded);
        Assert.False(s.Jack._isAirControl);
        Assert.True(s.Jack._anim.GetBool("Ground"));
        Assert.Equal(landsAt, At(s).y, 2);
    }

    [Fact]
    public void WalkingOffALedgeHeFallsToTheGroundBelow()
    {
        Host.Reset();
        var s = StageScene.Load(build: st =>
        {
            // 200 wide and centred at -98, the ground spans x -198..2.
            st.Ground.transform.position = new Vector2(-98, -1);    // its edge at x = 2
            // This box spans y -5..-3, so he lands at -3.
            StageScene.Box("Below", new Vector2(0, -4), new Vector2(200, 2), parent: st.Map);
        });
        Host.SetAxis("Horizontal", 1);
        // 0.32 s at 11 is about 3.5, which takes him past the edge at 2.
        Host.Run(0.32f);
        Assert.False(s.Jack._isGrounded);
        Assert.True(s.Jack._isAirControl);
        Assert.True(At(s).y < 0);
        Host.Run(0.5f);
        Assert.True(s.Jack._isGrounded);
        Assert.Equal(-3f, At(s).y, 2);
    }

    // The jump rises about 3.7 (15 up under three times gravity); a ceiling over his head keeps him down.
    [Theory]
    [InlineData(false, 3.5f, 3.9f)]
    [InlineData(true, 0f, 0.01f)]
    public void TheJumpNeedsRoomOverhead(bool ceiling, float low, float high)
    {
        Host.Reset();
        var s = StageScene.Load(build: st =>
        {
            // The ceiling spans y 2.5..3.5, just over his head.
            if (ceiling) StageScene.Box("Ceiling", new Vector2(0, 3), new Vector2(4, 1), parent: st.Map);
        });
        Host.Run(0.1f);
        Host.Press("Jump");
        float top = 0;
        // The top is taken over every frame, because a single sample could miss the peak.
        for (int i = 0; i < 40; i++) { Host.Step(); top = System.Math.Max(top, At(s).y); }
        Assert.InRange(top, low, high);
    }

    [Fact]
    public void ThereIsNoSecondJumpInTheAir()
    {
        Host.Reset();
        var s = StageScene.Load();
        Host.Run(0.1f);
        Host.Tap("Jump");
        Host.Run(0.3f);
        float vy = s.Controller.GetComponent<Rigidbody2D>().velocity.y;
        Host.Tap("Jump");
        Host.Step();
        // A lower y velocity after the second tap shows it added no new upward push.
        Assert.True(s.Controller.GetComponent<Rigidbody2D>().velocity.y < vy);
        Assert.False(s.Jack._isGrounded);
    }

    // LocatePlayer's turn sets the way he faces (its y 0: left); walking turns him only when he goes the other way.
    [Theory]
    [InlineData(0f, -1f, true)]
    [InlineData(0f, 1f, false)]
    [InlineData(180f, 1f, false)]
    [InlineData(180f, -1f, true)]
    public void HeFacesTheWayHeWalks(float turn, float axis, bool left)
    {
        Host.Reset();
        var s = StageScene.Load(build: st => st.Locate.localEulerAngles = new Vector3(0, turn, 0));
        Assert.Equal(turn == 0, s.Jack._facingLeft);
        Assert.Equal(turn == 0, s.Corny._facingLeft);
        Host.Run(0.1f);
        Host.SetAxis("Horizontal", axis);
        Host.Run(0.1f);

        Assert.Equal(left, s.Jack._facingLeft);
        Assert.Equal(left ? 0f : 180f, s.Jack.transform.eulerAngles.y, 3);
        // The run speed is 11 each way.
        Assert.Equal(axis * 11f, s.Controller.GetComponent<Rigidbody2D>().velocity.x, 3);
    }
}
