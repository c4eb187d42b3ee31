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
        // Every public AudioClip field of T gets a clip named after the field, so a subclass's own
        // sounds are set too.
        foreach (var f in typeof(T).GetFields())
            if (f.FieldType == typeof(AudioClip)) f.SetValue(npc, Scenes.Clip(f.Name));
        var loc = go.AddComponent<LeanLocalization>();
        Host.AddLanguage(loc, "English", english);
        // Korean lines are the English ones with a "KO " prefix, so a test can tell which language
        // was picked.
        Host.AddLanguage(loc, "Korean", Array.ConvertAll(english, l => "KO " + l));
        var area = go.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.offset = new Vector2(0, 1.5f);
        // The trigger area spans x ± 2 around the NPC and y 0..3, offset 1.5 up.
        area.size = new Vector2(4, 3);
        Scenes.Make<SpriteRenderer>("SpeechBubble", go.transform, false);
        npc._text = english;
        // One flag per line, all false, so every line waits for a key. Tests set a flag to make a
        // line auto.
        npc._auto = new bool[english.Length];
        // Callers pass one speaker per line.
        npc._speakerState = speakers;
        npc._time = 1f;
        npc._distance = 2f;
        npc._greeting = true;
        // Empty, not null: an NPC with no diary entry records none.
        npc._nameAdventureDiary = new string[0];
        return npc;
    }

    static GameObject Window(StageParts s) { return s.GM._tutorialWindow; }
    static string Line(StageParts s) { return Window(s).transform.Find("Talk").GetComponent<Text>().text; }
    static bool Shows(StageParts s, string speaker) { return Window(s).transform.Find(speaker).gameObject.activeSelf; }
    static float X(StageParts s) { return s.Controller.transform.position.x; }

    // Up for a frame, by the key (or on the pad's arrow); the talk begins once the NPC's clip is most of the way through.
    static void PressUp(StageParts pad = null)
    {
        if (pad != null) pad.PadDown("Up"); else Host.SetAxis("Vertical", 1);
        Host.Step();
        if (pad != null) pad.PadUp("Up"); else Host.SetAxis("Vertical", 0);
        // 0.6 s outlasts the 0.5 s state added to the NPC's Animator.
        Host.Run(0.6f);
    }

    static void Next() { Host.Tap("Fire1"); Host.Step(); }

    // Jack walks up to the NPC until its prompt blinks, and talks through all its lines.
    static void TalkWith(StageParts s, NPC npc)
    {
        var bubble = npc.transform.Find("SpeechBubble").gameObject;
        Host.SetAxis("Horizontal", npc.transform.position.x > X(s) ? 1 : -1);
        // The walk is capped at 200 steps, so a test fails on its checks rather than looping for
        // ever.
        for (int i = 0; i < 200 && !bubble.activeSelf; i++) Host.Step();
        Host.SetAxis("Horizontal", 0);
        PressUp();
        // One Next per line; the last one ends the talk, and 1.5 s covers the goodbye.
        foreach (var line in npc._text) Next();
        Host.Run(1.5f);
    }

    [Fact]
    public void JackTalksWithAnNpcAndGetsControlBack()
    {
        Host.Reset();
        // The language is saved before the load, so the NPC reads it when the stage starts.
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
        // The old man stands at 5 and his area starts at 3, so Jack stops short of him.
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
        // Right after the last line he still waits; control comes back 1.5 s later.
        Assert.Equal(PlayerController.State.Wait, s.Controller._state);
        Host.Run(1.5f);
        Assert.False(Window(s).activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        Assert.False(s.Canvas.GetComponent<Animator>().GetBool("Hide"));
        Assert.True(s.GM._dailyRecordWindow.activeSelf);
        Assert.True(title.activeInHierarchy);
        Assert.True(subject.activeInHierarchy);
        Assert.Equal(1, PlayerPrefs.GetInt("Diary_OldMan"));
        Host.Run(3f);
        Assert.False(s.GM._dailyRecordWindow.activeSelf);

        float x = X(s);
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.3f);
        // Moving more than 1 in 0.3 s shows the walk is his again.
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
        // Phillip stands at 6, and Jack ends 1.5 to 2 to his left.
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
        // The arrow stands at x 12.
        Assert.InRange(X(s), 11.8f, 12.2f);
        // The last line shows one step after the arrow goes.
        Host.Step();
        Assert.True(Window(s).activeSelf);
        Assert.Equal("Well done.", Line(s));

        Next();
        Host.Run(1.5f);
        Assert.False(Window(s).activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
    }

    [Theory]
    [InlineData(null, "Hello.")]
    [InlineData("English", "Hello.")]
    [InlineData("Korean", "KO Hello.")]
    public void TheNpcSpeaksTheSavedLanguage(string saved, string line)
    {
        Host.Reset();
        if (saved != null) PlayerPrefs.SetString("Language", saved);
        var s = StageScene.Load(build: st => Npc<OldMan>(st, "OldMan", 1.5f, new[] { NPC.Speaker.Oldman }, "Hello."));
        Host.Run(0.1f);
        PressUp();
        Assert.Equal(line, Line(s));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnAutoLastLineEndsTheTalkAndOnlyARepeatingNpcTalksAgain(bool repeat)
    {
        Host.Reset();
        OldMan man = null;
        var s = StageScene.Load(build: st =>
        {
            man = Npc<OldMan>(st, "OldMan", 1.5f, new[] { NPC.Speaker.Oldman, NPC.Speaker.Oldman }, "Hello.", "Bye.");
            // The last line is auto, so it gets no Press Button and ends on its own.
            man._auto[1] = true;
            man._isRepeat = repeat;
        });
        Host.Run(0.1f);
        PressUp();
        Next();
        Assert.Equal("Bye.", Line(s));
        Assert.False(Window(s).transform.Find("Press Button").gameObject.activeSelf);
        // 0.9 s into the auto line he still waits.
        Host.Run(0.9f);
        Assert.Equal(PlayerController.State.Wait, s.Controller._state);
        Host.Run(1.6f);                               // the line's time, then the goodbye
        Assert.False(Window(s).activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);

        PressUp(s);                                 // the pad's Up this time
        Assert.Equal(repeat, Window(s).activeSelf);
        Assert.Equal(repeat ? PlayerController.State.Wait : PlayerController.State.Idle, s.Controller._state);
        if (repeat) Assert.Equal("Hello.", Line(s));
    }

    // The Worry quest: in stage 5 Care comes once Worry has talked, and talking with Care saves the quest;
    // stage 6 has them only when it is saved, and there Care's talk moves the bulb to its place.
    static void WorryAndCare(StageParts st, float worryAt, float careAt, out Worry worry, out Care care)
    {
        worry = Npc<Worry>(st, "Worry", worryAt, new[] { NPC.Speaker.Worry }, "Where is my friend?");
        care = Npc<Care>(st, "Care", careAt, new[] { NPC.Speaker.Carey }, "Thank you!");
        worry._care = care.gameObject;
        care._worry = worry.gameObject;
    }

    [Fact]
    public void TheWorryQuestIsSavedInStageFive()
    {
        Host.Reset();
        Worry worry = null; Care care = null;
        var s = StageScene.Load("Ep1_stage5", st => WorryAndCare(st, 4, -6, out worry, out care));
        Host.Run(0.1f);
        // Care starts hidden until Worry has talked.
        Assert.False(care.gameObject.activeSelf);

        TalkWith(s, worry);
        Assert.True(care.gameObject.activeSelf);
        // Talking with Worry alone does not save the quest.
        Assert.Equal(0, PlayerPrefs.GetInt("WorryQuest", 0));
        TalkWith(s, care);
        Assert.Equal(1, PlayerPrefs.GetInt("WorryQuest", 0));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void StageSixHasWorryAndCareOnlyWhenTheQuestIsSaved(int saved)
    {
        Host.Reset();
        PlayerPrefs.SetInt("WorryQuest", saved);
        Worry worry = null; Care care = null;
        var s = StageScene.Load("Ep1_stage6", st =>
        {
            WorryAndCare(st, -8, 4, out worry, out care);
            care._bulb = Scenes.Make<AudioSource>("Bulb", st.Map).gameObject.AddComponent<Bulb>();
            // The bulb starts at (30, 5), away from its place at (8, 3).
            care._bulb.transform.position = new Vector3(30, 5, 0);
            care._bulbPosition = Scenes.Make("Bulb Position", st.Map).transform;
            care._bulbPosition.position = new Vector3(8, 3, 0);
        });
        Host.Run(0.1f);
        Assert.Equal(saved == 1, worry.gameObject.activeSelf);
        Assert.Equal(saved == 1, care.gameObject.activeSelf);
        if (saved == 0) return;

        TalkWith(s, care);
        Assert.Equal(8f, care._bulb.transform.position.x, 3);
        // y is checked within 0.4 of the place's 3.
        Assert.InRange(care._bulb.transform.position.y, 2.6f, 3.4f);
    }

    [Fact]
    public void PhillipShowsTheWayWithTheCameraBeforeHeTalks()
    {
        Host.Reset();
        PhillipCameraMove phil = null;
        var s = StageScene.Load(build: st =>
        {
            phil = Npc<PhillipCameraMove>(st, "Phillip", 4, new[] { NPC.Speaker.Phillip }, "That is the way.");
            phil._isAutoPlaying = true;
            // The camera passes over (20, 4) and ends at (30, 0).
            phil._points = new[] { Scenes.Make("Point 1", st.Map).transform, Scenes.Make("Point 2", st.Map).transform };
            phil._points[0].position = new Vector3(20, 4, 0);
            phil._points[1].position = new Vector3(30, 0, 0);
        });
        Host.Run(0.1f);
        Host.SetAxis("Horizontal", 1);
        for (int i = 0; i < 100 && s.Controller._state != PlayerController.State.Wait; i++) Host.Step();
        Host.SetAxis("Horizontal", 0);

        // The camera leaves Jack, passes the first point, stops at the last, and comes back to him.
        var cam = s.Camera.transform;
        float top = 0, far = 0;
        for (int i = 0; i < 400; i++)
        {
            Host.Step();
            if (cam.position.x > 19.9f && cam.position.x < 20.1f) top = Math.Max(top, cam.position.y);
            far = Math.Max(far, cam.position.x);
        }
        // 4 plus the camera's 2.5 height over what it follows.
        Assert.Equal(6.5f, top, 1);
        Assert.Equal(30f, far, 2);
        Assert.True(s.Camera.GetPlaying() == false);
        // Back on Jack at the usual (0, 2.5, -12).
        Assert.Equal(s.Controller.transform.position + new Vector3(0, 2.5f, -12), cam.position);
        Assert.False(Window(s).activeSelf);

        // Nine seconds after it set out, he talks.
        Host.Run(2f);
        Assert.Equal("That is the way.", Line(s));
    }

    [Fact]
    public void TheMonologueRabbitSpeaksOnceAsJackPasses()
    {
        Host.Reset();
        MonologueRabbit rabbit = null;
        var s = StageScene.Load(build: st =>
            rabbit = Npc<MonologueRabbit>(st, "Rabbit", 4, new[] { NPC.Speaker.Rabbit, NPC.Speaker.Rabbit }, "Hm...", "Carrots."));
        Host.Run(0.1f);
        Host.SetAxis("Horizontal", 1);
        for (int i = 0; i < 100 && !Window(s).activeSelf; i++) Host.Step();
        Assert.Equal("Hm...", Line(s));
        Assert.True(Shows(s, "Rabbit"));
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);   // no Up, no stop: he walks on
        float x = X(s);
        Host.Run(0.2f);
        Assert.True(X(s) > x + 1);
        Host.SetAxis("Horizontal", -1);
        Next();
        Next();
        Host.Run(1.6f);
        Assert.False(Window(s).activeSelf);
        Assert.True(X(s) < 1.5f);                   // out of its reach, and back past it: it has said its piece
        Host.SetAxis("Horizontal", 1);
        // Each step checks the window stays shut, because the rabbit talks only once.
        for (int i = 0; i < 200 && X(s) < 7; i++) { Host.Step(); Assert.False(Window(s).activeSelf); }
        Assert.True(X(s) >= 7);
    }

    [Fact]
    public void TheStopRabbitBlocksJackAndTellsHimWhy()
    {
        Host.Reset();
        StopRabbit rabbit = null;
        var s = StageScene.Load(build: st =>
        {
            rabbit = Npc<StopRabbit>(st, "StopRabbit", 5, new[] { NPC.Speaker.Rabbit }, "Only rabbits pass!");
            // A solid collider makes the rabbit block Jack instead of letting him into its area.
            rabbit.GetComponent<BoxCollider2D>().isTrigger = false;
            // A Rabbit toy at x 2, on his way, for him to take later.
            st.GM.tools = new[] { Toys.Make<Rabbit>("Rabbit", new Vector2(2f, 0), st.Tools).gameObject };
        });
        Host.Run(0.1f);
        Host.SetAxis("Horizontal", 1);
        Host.Run(1.5f);
        Assert.Equal(2.5f, X(s), 1);                // the rabbit's side, less Jack's half width
        Assert.Equal("Only rabbits pass!", Line(s));
        Assert.True(rabbit.gameObject.activeSelf);
        Host.SetAxis("Horizontal", -1);
        Next();
        Host.Run(0.2f);
        Host.SetAxis("Horizontal", 0);
        Host.Run(1.4f);
        Assert.False(Window(s).activeSelf);
        Host.SetAxis("Horizontal", 1);              // each bump, the same words
        Host.Run(1.5f);
        Assert.Equal("Only rabbits pass!", Line(s));
        Assert.Equal(2.5f, X(s), 1);
        Next();
        Host.SetAxis("Horizontal", 0);
        Host.Run(1.6f);

        // As a rabbit, Jack is let through.
        Host.Tap("Possession");
        Host.Run(0.6f);
        // He is in the rabbit toy now.
        Assert.Equal(PlayerController.State.ToolPos, s.Controller._state);
        Host.SetAxis("Horizontal", 1);
        Host.Run(2f);
        Assert.False(rabbit.gameObject.activeSelf);
        Assert.False(Window(s).activeSelf);
        Assert.True(X(s) > 7);
    }

    [Fact]
    public void PhillipTeachesToynizeAndTheNewToyIsRecorded()
    {
        Host.Reset();
        PhillipJackToynize phil = null;
        Toy block = null;
        GameObject entry = null;
        var s = StageScene.Load(build: st =>
        {
            phil = Npc<PhillipJackToynize>(st, "Phillip", 1.5f, new[] { NPC.Speaker.Phillip, NPC.Speaker.Phillip, NPC.Speaker.Phillip },
                "A toy!", "Toynize it.", "You did it!");
            phil._indexOfFixingToy = 1;
            phil._indexOfQuest = 1;
            phil._arrow = Scenes.Make("Arrow", st.Map, false);
            // The block sits at x 7, where Jack walks to take it.
            phil._toy = block = Toys.Make("Block", new Vector2(7, 0), st.Tools);
            st.GM.tools = new[] { block.gameObject };
            // The entry is named after the toy; the toy is saved under the same name, "Block".
            entry = Scenes.Make<Image>("Block", st.GM._dailyRecordWindow.transform.Find("Record/New Toy"), false).gameObject;
        });
        var highlight = s.ToynizeButton.transform.Find("Highlight").gameObject;
        Host.Run(0.1f);
        PressUp();
        Next();

        // The lesson: the arrow and the toynize button's highlight show, and Jack is free until he is in the toy.
        Assert.False(Window(s).activeSelf);
        Assert.True(phil._arrow.activeSelf);
        Assert.True(highlight.activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        Host.Run(0.5f);                             // his greeting
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.5f);
        Host.SetAxis("Horizontal", 0);
        Host.Tap("Possession");
        Host.Run(0.4f);
        Assert.Equal(PlayerController.State.ToolPos, s.Controller._state);
        Assert.False(phil._arrow.activeSelf);
        Assert.False(highlight.activeSelf);
        Assert.Equal("You did it!", Line(s));

        // The new toy is shown and kept for the collection.
        Assert.True(entry.activeInHierarchy);
        // The toy's name is the saved key.
        Assert.Equal(1, PlayerPrefs.GetInt("Block", 0));
        Next();
        Host.Run(1.5f);
        Assert.False(Window(s).activeSelf);
        Assert.Equal(PlayerController.State.ToolPos, s.Controller._state);
    }

    // The cart quest: Phillip keeps the cart from Jack until he has carried the rabbit into it; in the cart, 16 past
    // Phillip, time stands still until the function button boosts it; 70 past him, the last line.
    [Fact]
    public void TheCartQuestWantsTheRabbitInTheCartThenTheBoost()
    {
        Host.Reset();
        CartQuest phil = null;
        Rabbit rabbit = null;
        Cart cart = null;
        var s = StageScene.Load(build: st =>
        {
            var speakers = new[] { NPC.Speaker.Phillip, NPC.Speaker.Cart, NPC.Speaker.Cart, NPC.Speaker.Cart, NPC.Speaker.Phillip };
            // The cart's lines are left empty.
            phil = Npc<CartQuest>(st, "Phillip", 1.5f, speakers, "Put the rabbit in the cart.", "", "", "", "What a ride!");
            phil._indexOfQuest = 1;
            phil._arrow = Scenes.Make("Arrow", st.Map, false);
            phil._rabbit = rabbit = Toys.Make<Rabbit>("Rabbit", new Vector2(-3, 0), st.Tools);
            phil._cart = cart = Toys.Cart(new Vector2(6, 0), st.Tools);
            st.GM.tools = new[] { rabbit.gameObject, cart.gameObject };
        });
        var highlight = s.FunctionButton.transform.Find("Highlight").gameObject;
        Host.Run(0.1f);
        PressUp();
        Assert.Equal("Put the rabbit in the cart.", Line(s));
        Next();
        Assert.False(Window(s).activeSelf);
        Assert.True(phil._arrow.activeSelf);
        Assert.Equal(PlayerController.State.Idle, s.Controller._state);
        Assert.Equal(Toy.State.Possession, cart._state);   // not to be had yet

        // As the rabbit, Jack jumps into the cart and lets it go there: the cart is his to take.
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.5f);
        Host.SetAxis("Horizontal", 0);
        Host.Tap("Possession");
        Host.Run(0.4f);
        Assert.Equal(Toy.State.Possession, rabbit._state);
        Host.SetAxis("Horizontal", 1);
        // Jack runs to 4.5 and jumps from there. Letting go of the axis past 6 drops him into the
        // cart at 6.
        for (int i = 0; i < 200 && X(s) < 4.5f; i++) Host.Step();
        Host.Press("Jump");
        for (int i = 0; i < 40; i++) { Host.Step(); if (X(s) > 6) Host.SetAxis("Horizontal", 0); }
        Host.Release("Jump");
        Host.Run(0.5f);
        Host.Tap("Possession");
        Host.Run(1f);
        Assert.Same(cart.transform, rabbit.transform.parent);
        Assert.Equal(Toy.State.Normal, cart._state);
        Assert.False(phil._arrow.activeSelf);
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.6f);
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.4f);
        Host.SetAxis("Horizontal", 0);
        Host.Tap("Possession");
        Host.Run(0.4f);
        // Taken by Jack, the cart is on the Default layer.
        Assert.Equal(LayerMask.NameToLayer("Default"), cart.gameObject.layer);

        // He drives on with the rabbit aboard; 16 past Phillip the world stops and the function button lights up.
        Host.SetAxis("Horizontal", 1);
        // The loop stops once time stands still, within 300 steps.
        for (int i = 0; i < 300 && Time.timeScale > 0; i++) Host.Step();
        // Distances are measured from Phillip at 1.5.
        Assert.InRange(X(s) - 1.5f, 16f, 16.5f);
        Assert.True(highlight.activeSelf);
        float x = X(s);
        Host.Run(0.5f);
        // Exact equality holds, as nothing moves while time stands still.
        Assert.Equal(x, X(s));
        Assert.Same(cart.transform, rabbit.transform.parent);

        // The button: time runs again and the cart boosts.
        s.FunctionButton.OnPointerDown(null);
        // The button is held for two steps.
        Host.Step(2);
        s.FunctionButton.OnPointerUp(null);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(highlight.activeSelf);
        Assert.Equal(1, cart.buster_count);
        Assert.True(cart.Buster_OK);

        // 70 past Phillip, the HUD hides for his last line; a key ends the talk, Jack still in the cart.
        for (int i = 0; i < 500 && !Window(s).activeSelf; i++) Host.Step();
        Host.SetAxis("Horizontal", 0);
        // Again measured from Phillip's 1.5.
        Assert.InRange(X(s) - 1.5f, 70f, 73f);
        Assert.Equal("What a ride!", Line(s));
        Assert.True(s.Canvas.GetComponent<Animator>().GetBool("Hide"));
        Next();
        Host.Run(1.5f);
        Assert.False(Window(s).activeSelf);
        Assert.False(s.Canvas.GetComponent<Animator>().GetBool("Hide"));
        Assert.Equal(PlayerController.State.ToolPos, s.Controller._state);
    }
}
