// The host's part for a stage scene (Ep{e}_stage{s}), built in code as Unity would load it, for every stage test.
using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>Handles on a stage: what its builder made, and the kept Jack and Corny that its GM woke.</summary>
public class StageParts
{
    public string Name;
    public GM GM;
    public Transform Locate, Map, Tools, Monsters, Canvas;
    public GameObject Ground;
    public MainCamera Camera;
    public JoyStick JoyStick;
    public JoyStickButton JumpButton, ToynizeButton, FunctionButton, TalkingButton;
    public PlayerController Controller;
    public Player Jack;
    public TestTrigger Trigger;
    public CornyController Pet;
    public Corny Corny;
    public AudioSource Bgm;

    /// <summary>Finds the kept objects again (after a load).</summary>
    public StageParts Find()
    {
        // Find looks the kept objects up by name, so the Intro must keep them under these exact
        // names. GameObject.Find gives null for a missing one, and .transform then throws.
        Transform player = GameObject.Find("PreLoadPlayer").transform, pet = GameObject.Find("PreLoadPet").transform;
        Controller = player.Find("Player").GetComponent<PlayerController>();
        Jack = Controller.transform.Find("Jack").GetComponent<Player>();
        Trigger = player.Find("Toynize Trigger").GetComponent<TestTrigger>();
        Pet = pet.Find("Pet").GetComponent<CornyController>();
        Corny = Pet.transform.Find("Corny").GetComponent<Corny>();
        Bgm = GameObject.Find("BGM_Controller").GetComponent<AudioSource>();
        return this;
    }

    /// <summary>A pointer on the on-screen joystick's key (Up, Down, Left, Right), as the event system calls it.</summary>
    public void PadDown(string key) { Key(key).OnPointerDown(null); }
    public void PadEnter(string key) { Key(key).OnPointerEnter(null); }
    public void PadUp(string key) { Key(key).OnPointerUp(null); }
    JoyStickDirectionKey Key(string key) { return JoyStick.transform.Find(key).GetComponent<JoyStickDirectionKey>(); }
}

public static class StageScene
{
    /// <summary>
    /// Starts as the game does: Intro (which keeps PreLoadPlayer, PreLoadPet and BGM_Controller), then the stage
    /// <paramref name="scene"/>; returns once it is loaded (GM.OnEnable done; Start comes with the next frame). <paramref name="build"/>
    /// runs inside the stage's builder, after the standard pieces, to add toys, monsters, gimmicks (under
    /// stage.Map / stage.Tools / stage.Monsters), set GM.tools, move stage.Locate... The ground's top is y = 0.
    /// </summary>
    public static StageParts Load(string scene = "Ep1_stage1", Action<StageParts> build = null)
    {
        Host.RegisterScene("Intro", () => Scenes.BuildIntro());
        GM._checkPointPosition = Vector3.zero;      // a new game has reached no checkpoint (static, kept like a process's)
        // The builder is registered before any load, so the host can build the stage when
        // SceneManager.LoadScene asks for it.
        var stage = Register(scene, build);
        Host.LoadFirstScene("Intro");
        Host.Step();
        SceneManager.LoadScene(scene);
        // Once this step returns, the stage is loaded and GM.OnEnable has run but Start has not.
        // Callers step or run once more before checking anything Start sets.
        Host.Step();
        // GameObject.Find reaches the kept objects as well, so they are found in the stage now
        // loaded.
        return stage.Find();
    }

    /// <summary>Registers the builder of a stage scene, for a load by the game (retry, next stage, stage select).</summary>
    public static StageParts Register(string scene, Action<StageParts> build = null)
    {
        // Build fills this same StageParts on every load of the scene, so a reload (retry, next
        // stage) overwrites its handles. Call Find again after one.
        var stage = new StageParts { Name = scene };
        Host.RegisterScene(scene, () => Build(stage, build));
        return stage;
    }

    /// <summary>A solid box of the given layer (ground, wall, ceiling), centred at <paramref name="center"/>; the
    /// stage's own pieces go under stage.Map, as the game's code looks for a parent on what it hits.</summary>
    public static GameObject Box(string name, Vector2 center, Vector2 size, string layer = "Ground", Transform parent = null)
    {
        var go = Scenes.Make(name, parent);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = center;
        // No offset is set, so the box spans center ± size / 2. Ground at (0, -1) with size (200,
        // 2) spans y -2..0, which puts its top at 0.
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    }

    static void Build(StageParts stage, Action<StageParts> build)
    {
        var gm = stage.GM = Scenes.Make<GM>("GM");
        // The clip is named "<scene> BGM" so a test can check that this stage's music reaches the
        // kept BGM_Controller.
        gm.gameObject.AddComponent<AudioSource>().clip = Scenes.Clip(stage.Name + " BGM");
        // Empty, not null: a stage with no toys has none to walk. Builders replace it.
        gm.tools = new GameObject[0];
        gm.Camera_Origin_Size = new[] { 40, 50, 60 };
        gm._bulbImage = new Sprite();
        gm._gameoverEffectSound = Scenes.Clip("Gameover");

        var canvas = stage.Canvas = Scenes.Make("UI Canvas", Scenes.Make("UI", gm.transform).transform).transform;
        canvas.gameObject.AddComponent<CanvasScaler>();
        // The talk tests read this Animator's "Hide" bool to see the HUD hidden and shown again.
        canvas.gameObject.AddComponent<Animator>();
        var pad = Scenes.Make("VirtualPadWindow", canvas).transform;
        stage.JoyStick = Scenes.Make<JoyStick>("JoyStick", pad);
        // Starts centred, so no direction is held when the stage begins.
        stage.JoyStick._direction = JoyStick.DirectionKey.Center;
        // These names are the ones StageParts.PadDown, PadEnter and PadUp look up.
        foreach (var key in new[] { "Up", "Down", "Left", "Right" })
            Scenes.Make<JoyStickDirectionKey>(key, stage.JoyStick.transform).gameObject.AddComponent<Image>();
        stage.JumpButton = PadButton("Jump Button", pad);
        stage.ToynizeButton = PadButton("Toynize Button", pad);
        stage.FunctionButton = PadButton("Function Button", pad);
        stage.FunctionButton.gameObject.AddComponent<Button>();
        foreach (var toy in new[] { "Cart", "Sticky", "Tenny" }) Scenes.Make<Image>(toy, stage.FunctionButton.transform, false);
        stage.TalkingButton = PadButton("Talking Button", pad);

        gm._sliderHealth = Scenes.Make<Slider>("HP Slider", canvas);
        // The health slider starts full.
        gm._sliderHealth.value = 1f;
        gm._bulbCollection = Scenes.Make("Bulbs", canvas);
        for (int i = 0; i < 3; i++) Scenes.Make<Image>("Bulb", gm._bulbCollection.transform);
        gm._jellyCollection = Scenes.Make("Jelly", canvas);
        Scenes.Make<Text>("Amount Jelly", gm._jellyCollection.transform).text = "0";
        gm._stateWindow = Scenes.Make<StateUIManager>("State Window", canvas);
        gm._stateWindow._jackState = Scenes.Make<Image>("Jack State", gm._stateWindow.transform, false);
        gm._stateWindow._cornyState = Scenes.Make<Image>("Corny State", gm._stateWindow.transform, false);

        gm._optionWindow = Scenes.Make("Option Window", canvas, false);
        gm._sliderMusic = Scenes.Make<Slider>("Music Slider", gm._optionWindow.transform);
        gm._sliderEffectSound = Scenes.Make<Slider>("Effect Sound Slider", gm._optionWindow.transform);
        gm._gameoverWindow = Scenes.Make("Gameover Window", canvas, false);
        // The talk window: the line, one portrait per speaker (children 1..n-2), the next button.
        gm._tutorialWindow = Scenes.Make("Tutorial Window", canvas, false);
        gm._tutorialWindow.AddComponent<AudioSource>().clip = Scenes.Clip("Talk");
        Scenes.Make<Text>("Talk", gm._tutorialWindow.transform).gameObject.AddComponent<Animator>();
        // One child per NPC.Speaker name, in enum order, between Talk (child 0) and Press Button
        // (the last). Tests find a portrait by its speaker's name, so the child names must match
        // the enum.
        foreach (var speaker in Enum.GetNames(typeof(NPC.Speaker)))
            Scenes.Make<Animator>(speaker, gm._tutorialWindow.transform, false);
        Scenes.Make<Image>("Press Button", gm._tutorialWindow.transform);
        gm._dailyRecordWindow = Scenes.Make("Daily Record Window", canvas, false);
        Scenes.Make<Image>("New Toy", Scenes.Make("Record", gm._dailyRecordWindow.transform).transform);
        gm._loadingWindow = Scenes.Make("Loading Window", canvas, false);
        var numbers = Scenes.Make("Stage Number", gm._loadingWindow.transform).transform;
        for (int i = 1; i <= 6; i++) Scenes.Make<Image>("Stage " + i, numbers, false);

        var cam = Scenes.Make("Main Camera");
        // The tag lets Camera.main find this camera.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        stage.Camera = cam.AddComponent<MainCamera>();
        stage.Camera._duration = 0.3f;
        stage.Camera._magnitude = 0.2f;
        stage.Camera._minFieldOfView = 50;
        foreach (var fade in new[] { "FadeOutRight", "FadeOutLeft", "FadeOutAlpha" })
            Scenes.Make<SpriteRenderer>(fade, cam.transform, fade != "FadeOutAlpha").gameObject.AddComponent<Animation>();

        stage.Locate = Scenes.Make("LocatePlayer").transform;
        stage.Map = Scenes.Make("Map").transform;
        // 200 wide and centred at (0, -1), the ground spans x -100..100 with its top at y 0.
        stage.Ground = Box("Ground", new Vector2(0, -1), new Vector2(200, 2), "Ground", stage.Map);
        stage.Tools = Scenes.Make("Tools").transform;
        stage.Monsters = Scenes.Make("Monsters").transform;
        // The builder runs last, after every standard piece exists, so it can move or replace them
        // (Ground, Locate, GM.tools).
        if (build != null) build(stage);
    }

    static JoyStickButton PadButton(string name, Transform pad)
    {
        var button = Scenes.Make<JoyStickButton>(name, pad);
        button.gameObject.AddComponent<Image>();
        // Tests check this Highlight child to see whether a lesson has lit the button.
        Scenes.Make<Image>("Highlight", button.transform, false);
        return button;
    }
}
