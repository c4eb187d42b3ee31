using System;
using Lean.Localization;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J23 Talk and tutorials: an NPC's talk, Phillip's lessons, the quests; and the rules they rest on.
public class TalkTests
{
    /// <summary>An NPC of type T at <paramref name="x"/> on the ground, as its prefab is laid out: the animator, the
    /// voice, the lines per language (English, Korean), the trigger area around it, the blinking speech bubble.</summary>
    public static T Npc<T>(StageParts st, string name, float x, NPC.Speaker[] speakers, params string[] english) where T : NPC
    {
        var go = Scenes.Make(name, st.Map);
        go.transform.position = new Vector3(x, 0, 0);
        var npc = go.AddComponent<T>();
        Host.AddState(go.AddComponent<Animator>(), "", 0.5f);
        npc._audioSource = go.AddComponent<AudioSource>();
        foreach (var f in typeof(T).GetFields())
            if (f.FieldType == typeof(AudioClip)) f.SetValue(npc, Scenes.Clip(f.Name));
        var loc = go.AddComponent<LeanLocalization>();
        Host.AddLanguage(loc, "English", english);
        Host.AddLanguage(loc, "Korean", Array.ConvertAll(english, l => "KO " + l));
        var area = go.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.offset = new Vector2(0, 1.5f);
        area.size = new Vector2(4, 3);
        Scenes.Make<SpriteRenderer>("SpeechBubble", go.transform, false);
        npc._text = english;
        npc._auto = new bool[english.Length];
        npc._speakerState = speakers;
        npc._time = 1f;
        npc._distance = 2f;
        npc._greeting = true;
        npc._nameAdventureDiary = new string[0];
        return npc;
    }

    static GameObject Window(StageParts s) { return s.GM._tutorialWindow; }
    static string Line(StageParts s) { return Window(s).transform.Find("Talk").GetComponent<Text>().text; }
    static bool Shows(StageParts s, string speaker) { return Window(s).transform.Find(speaker).gameObject.activeSelf; }
    static float X(StageParts s) { return s.Controller.transform.position.x; }

    // Up for a frame, as the key; the talk begins once the NPC's clip is most of the way through.
    static void PressUp()
    {
        Host.SetAxis("Vertical", 1);
        Host.Step();
        Host.SetAxis("Vertical", 0);
        Host.Run(0.6f);
    }

    static void Next() { Host.Tap("Fire1"); Host.Step(); }

    [Fact]
    public void JackTalksWithAnNpcAndGetsControlBack()
    {
        Host.Reset();
        PlayerPrefs.SetString("Language", "Korean");
        OldMan man = null;
        GameObject title = null, subject = null;
        var s = StageScene.Load(build: st =>
        {
            man = Npc<OldMan>(st, "OldMan", 5, new[] { NPC.Speaker.Oldman, NPC.Speaker.Jack, NPC.Speaker.Oldman },
                "Hello, boy.", "Hi!", "Take care.");
            man._playDailyRecord = true;
            var record = st.GM._dailyRecordWindow.transform.Find("Record");
            man._titleAdventureDiary = Scenes.Make<Image>("Episode 1", record).gameObject;
            man._subjectAdventureDiary = Scenes.Make<Image>("Old Man", record).gameObject;
            man._nameAdventureDiary = new[] { "Diary_OldMan" };
            title = man._titleAdventureDiary; subject = man._subjectAdventureDiary;
        });
        var bubble = man.transform.Find("SpeechBubble").gameObject;
        Host.Run(0.1f);

        // Near him, Jack sees the prompt blink.
        Host.SetAxis("Horizontal", 1);
        for (int i = 0; i < 100 && !bubble.activeSelf; i++) Host.Step();
        Host.SetAxis("Horizontal", 0);
        Assert.True(bubble.activeSelf);
        Assert.InRange(X(s), 2f, 3.5f);
        Host.Run(0.2f);
        Assert.False(Window(s).activeSelf);

        // Up: he stops, the bubble goes, the HUD hides and the first line comes in Korean with the old man's face.
        PressUp();
        Assert.Equal(PlayerController.State.Wait, s.Controller._state);
        Assert.False(bubble.activeSelf);
        Assert.True(s.Canvas.GetComponent<Animator>().GetBool("Hide"));
        Assert.True(Window(s).activeSelf);
        Assert.Equal("KO Hello, boy.", Line(s));
        Assert.True(Shows(s, "Oldman"));
        Assert.False(Shows(s, "Jack"));
        Assert.True(Window(s).transform.Find("Press Button").gameObject.activeSelf);
        Host.Run(1f);
        Assert.Equal("KO Hello, boy.", Line(s));     // a line stays until a key

        Next();
        Assert.Equal("KO Hi!", Line(s));
        Assert.True(Shows(s, "Jack"));
        Assert.False(Shows(s, "Oldman"));
        Next();
        Assert.Equal("KO Take care.", Line(s));
        Assert.True(Shows(s, "Oldman"));

        // The last line: the talk ends, control and the HUD come back, the diary entry is shown and saved.
        Next();
        Assert.False(Window(s).transform.Find("Press Button").gameObject.activeSelf);
        Assert.Equal(PlayerController.State.Wait, s.Controller._state);
        Host.Run(1.5f);
        Assert.False(Window(s).activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        Assert.False(s.Canvas.GetComponent<Animator>().GetBool("Hide"));
        Assert.True(s.GM._dailyRecordWindow.activeSelf);
        Assert.True(title.activeSelf);
        Assert.True(subject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("Diary_OldMan"));
        Host.Run(3f);
        Assert.False(s.GM._dailyRecordWindow.activeSelf);

        float x = X(s);
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.3f);
        Assert.True(X(s) < x - 1);
    }

    [Fact]
    public void PhillipWaitsForJackAtTheArrow()
    {
        Host.Reset();
        Phillip phil = null;
        var s = StageScene.Load(build: st =>
        {
            phil = Npc<Phillip>(st, "Phillip", 6, new[] { NPC.Speaker.Phillip, NPC.Speaker.Phillip, NPC.Speaker.Phillip },
                "Welcome!", "Walk to the arrow.", "Well done.");
            phil._isAutoPlaying = true;
            phil._indexOfQuest = 1;
            phil._arrow = Scenes.Make("Arrow", st.Map, false);
            phil._arrow.transform.position = new Vector3(12, 2, 0);
        });
        Host.Run(0.1f);

        // Jack comes into reach: he walks on his own to Phillip's side and the lesson begins.
        Host.SetAxis("Horizontal", 1);
        for (int i = 0; i < 100 && s.Controller._state != PlayerController.State.Wait; i++) Host.Step();
        Host.SetAxis("Horizontal", 0);
        Host.Run(1.5f);
        Assert.InRange(6 - X(s), 1.5f, 2f);
        Assert.Equal("Welcome!", Line(s));
        Assert.True(Shows(s, "Phillip"));
        Next();

        // The lesson: the window goes, the arrow shows and Jack has his control until he stands at it.
        Assert.False(Window(s).activeSelf);
        Assert.True(phil._arrow.activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        Host.Tap("Fire1");
        Host.Run(1f);
        Assert.False(Window(s).activeSelf);         // no key moves it on
        Host.SetAxis("Horizontal", 1);
        for (int i = 0; i < 200 && phil._arrow.activeSelf; i++) Host.Step();
        Host.SetAxis("Horizontal", 0);
        Assert.False(phil._arrow.activeSelf);
        Assert.InRange(X(s), 11.8f, 12.2f);
        Host.Step();
        Assert.True(Window(s).activeSelf);
        Assert.Equal("Well done.", Line(s));

        Next();
        Host.Run(1.5f);
        Assert.False(Window(s).activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
    }
}
