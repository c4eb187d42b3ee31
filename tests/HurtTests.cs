using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

// J14 Hurt and game over, J17 Options, and the rules they rest on.
public class HurtTests
{
    readonly ITestOutputHelper o;
    public HurtTests(ITestOutputHelper o) { this.o = o; }

    // The stage's windows as its scene holds them: the game-over and option windows with their managers, ten stage numbers.
    static void Windows(StageParts st)
    {
        var numbers = st.GM._loadingWindow.transform.Find("Stage Number");
        for (int i = numbers.childCount + 1; i <= 10; i++) Scenes.Make<Image>("Stage " + i, numbers, false);
        st.GM._gameoverWindow.AddComponent<GameOverUIManager>()._loadingWindow = st.GM._loadingWindow;
        var option = st.GM._optionWindow.AddComponent<OptionUIManager>();
        option._loadingWindow = st.GM._loadingWindow;
        option._sliderMusic = st.GM._sliderMusic;
        option._sliderEffectSound = st.GM._sliderEffectSound;
    }

    // Spikes on the Trap layer that its animation raises and lowers.
    static PrickleGround Spikes(StageParts st, float x, float width)
    {
        var go = StageScene.Box("PrickleGround", new Vector2(x, 0.5f), new Vector2(width, 1), "Trap", st.Map);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        return go.AddComponent<PrickleGround>();
    }

    // A monster: its body, and under it the collider that meets Jack.
    static GameObject Monster(StageParts st, Vector2 at)
    {
        var m = Scenes.Make("Monster", st.Monsters);
        m.layer = LayerMask.NameToLayer("Monster");
        m.transform.position = at;
        m.AddComponent<Rigidbody2D>();
        StageScene.Box("Dog", at + new Vector2(0, 0.75f), new Vector2(1.5f, 1.5f), "Monster", m.transform);
        return m;
    }

    // A pit: the ground ends at x = edge; the dead zone below it.
    static void Pit(StageParts st, float edge)
    {
        st.Ground.transform.position = new Vector2(edge - 100, -1);
        var zone = StageScene.Box("Deadzone", new Vector2(edge + 20, -8), new Vector2(40, 4), "Default", st.Map);
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        zone.AddComponent<Deadzone>();
    }

    static float X(StageParts s) { return s.Controller.transform.position.x; }

    // Steps until the HP slider drops below its value (at most max seconds); the time of the hit.
    static float UntilHurt(StageParts s, float max = 3f)
    {
        float hp = s.GM._sliderHealth.value;
        for (int i = 0; i < max / Host.FrameLength && s.GM._sliderHealth.value >= hp; i++) Host.Step();
        Assert.True(s.GM._sliderHealth.value < hp, "no hit");
        return Time.time;
    }

    [Fact]
    public void J14_SpikesAndAMonsterHurtJackThePitKillsHimAndRetryRestartsTheStage()
    {
        Host.Reset();
        PrickleGround spikes = null;
        GameObject faller = null;
        var s = StageScene.Load("Ep1_stage1", st =>
        {
            Windows(st);
            spikes = Spikes(st, -3, 1);
            Monster(st, new Vector2(5, 0));
            faller = Monster(st, new Vector2(14, 1));
            Pit(st, 10);
        });
        var hp = s.GM._sliderHealth;
        var body = s.Controller.GetComponent<Rigidbody2D>();
        var sprite = s.Jack.GetComponentInChildren<SpriteRenderer>();

        // The spikes go up for 1.5 s, down for 4; a monster that falls into the pit is gone.
        Host.Step();
        Assert.True(spikes.GetComponent<Animator>().GetBool("Up"));
        Host.Run(1.6f);
        Assert.True(spikes.GetComponent<Animator>().GetBool("Down"));
        Assert.False(spikes.GetComponent<Animator>().GetBool("Up"));
        Assert.False(faller.activeSelf);

        // Into the spikes: a tenth off the HP, knocked back away from them, blinking, the camera shaking.
        Host.SetAxis("Horizontal", -1);
        UntilHurt(s);
        Host.SetAxis("Horizontal", 0);
        Assert.Equal(0.9f, hp.value, 4);
        Assert.Equal(11f, body.velocity.x, 3);
        Assert.True(s.Jack.GetIsIvincible());
        Assert.True(s.Camera.GetPlaying());
        bool blinked = false;
        for (int i = 0; i < 10; i++) { Host.Step(); blinked |= !sprite.enabled; }
        Assert.True(blinked);
        Host.Run(1.5f);
        Assert.False(s.Jack.GetIsIvincible());
        Assert.True(sprite.enabled);

        // Into the monster: hurt again, pushed back left.
        Host.SetAxis("Horizontal", 1);
        UntilHurt(s);
        Assert.Equal(0.8f, hp.value, 4);
        Assert.True(body.velocity.x < 0);

        // On past it into the pit: dead at once, the game-over window 3 s later, and time stops.
        float fell = UntilHurt(s);
        Assert.Equal(0f, hp.value);
        Host.SetAxis("Horizontal", 0);
        Host.Step(2);
        Assert.True(s.Jack._anim.GetBool("Die"));
        Assert.True(body.isKinematic);
        Assert.Equal("Gameover", s.GM.GetComponent<AudioSource>().clip.name);
        Host.Run(2.8f);
        Assert.False(s.GM._gameoverWindow.activeSelf);
        Host.Run(0.3f);
        Assert.True(s.GM._gameoverWindow.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("_cryingAudio", s.Jack._audioSource.clip.name);

        // Retry: the loading window, then the same stage afresh, Jack at its start with full HP, running again.
        s.GM._gameoverWindow.GetComponent<GameOverUIManager>().OnRetryBtnClick();
        Host.Step();
        Assert.True(s.GM._loadingWindow.transform.Find("Stage Number/Stage 1").gameObject.activeSelf);
        Assert.True(Host.BannerShown);
        Host.Run(2f);
        Assert.Equal("Ep1_stage1", Host.ActiveScene);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1f, s.GM._sliderHealth.value);
        Assert.False(s.GM._gameoverWindow.activeSelf);
        Assert.Equal(0f, X(s), 3);
        Assert.False(body.isKinematic);
        Assert.False(s.Jack._anim.GetBool("Die"));
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.3f);
        Assert.InRange(X(s), 2f, 4f);
        Assert.Equal(0f, s.Controller.transform.position.y, 2);
    }
}
