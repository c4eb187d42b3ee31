// The host's part: the kept objects that the Intro scene holds, PreLoadPlayer and PreLoadPet, as their prefabs
// are laid out. Player and Pet wait inactive until a stage's GM places and wakes them.
using UnityEngine;

public static class PreLoad
{
    /// <summary>PreLoadPlayer: Player (PlayerController, the body) with Jack and Effects, and the Toynize Trigger.
    /// Jack stands on his feet at the body's origin: a circle at his feet, a box above it.</summary>
    public static GameObject BuildPlayer()
    {
        var root = Scenes.Make("PreLoadPlayer");
        var body = Scenes.Make("Player", root.transform, false);
        var controller = body.AddComponent<PlayerController>();

        var jack = Scenes.Make("Jack", body.transform);
        var player = jack.AddComponent<Player>();
        Feet(jack, 0.5f);
        var box = jack.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1f, 1.5f);
        box.offset = new Vector2(0, 1.5f);
        player._audioSource = jack.AddComponent<AudioSource>();
        Clips(player);
        Scenes.Make<AudioSource>("Voice", jack.transform);
        Scenes.Make<SpriteRenderer>("JackSprite", jack.transform);
        Check<PlayerGroundCheck>("GroundCheck", jack.transform, new Vector2(0, -0.05f), new Vector2(0.6f, 0.2f), "Ignore Raycast");
        // The check's point lies below his feet, as Damaged casts down to it from 0.4 under his origin; its box stays at the feet.
        var groundCheck = jack.transform.Find("GroundCheck");
        groundCheck.localPosition = new Vector3(0, -0.5f, 0);
        groundCheck.GetComponent<BoxCollider2D>().offset = new Vector2(0, 0.45f);
        Scenes.Make("CeilingCheck", jack.transform).transform.localPosition = new Vector3(0, 2.3f, 0);
        Scenes.Make("Center", jack.transform).transform.localPosition = new Vector3(0, 1.2f, 0);
        Check<PlayerStomp>("Stomp", jack.transform, new Vector2(0, 0.05f), new Vector2(0.9f, 0.3f), "Stomp");
        Effects(body.transform);
        controller._player = player;

        var trigger = Scenes.Make("Toynize Trigger", root.transform, false);
        trigger.layer = LayerMask.NameToLayer("UI");
        var area = trigger.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.offset = Vector2.up;
        area.size = new Vector2(1, 3);
        // Kinematic: the toys have no body of their own (they take the controller's when toynized), and Unity
        // sends trigger messages only where one of the pair has a Rigidbody2D.
        trigger.AddComponent<Rigidbody2D>().isKinematic = true;
        controller._toynizeTrigger = trigger.AddComponent<TestTrigger>();
        controller._toynizeTrigger._player = body.transform;
        return root;
    }

    /// <summary>PreLoadPet: Pet (CornyController, the body) with Corny and Effects; Corny follows Jack.</summary>
    public static GameObject BuildPet()
    {
        var root = Scenes.Make("PreLoadPet");
        var body = Scenes.Make("Pet", root.transform, false);
        body.layer = LayerMask.NameToLayer("Pet");
        var controller = body.AddComponent<CornyController>();

        var corny = Scenes.Make("Corny", body.transform);
        corny.layer = body.layer;
        corny.AddComponent<Animator>();
        var pet = corny.AddComponent<Corny>();
        Feet(corny, 0.4f);
        pet._audioSource = corny.AddComponent<AudioSource>();
        Clips(pet);
        Scenes.Make<SpriteRenderer>("ConySprite", corny.transform);
        Check<CornyGroundCheck>("GroundCheck", corny.transform, new Vector2(0, -0.05f), new Vector2(0.5f, 0.2f), "Ignore Raycast");
        Scenes.Make("Center", corny.transform).transform.localPosition = new Vector3(0, 0.4f, 0);
        Scenes.Make("WallCheckUpPoint", corny.transform).transform.localPosition = new Vector3(-0.7f, 1.2f, 0);
        Scenes.Make("WallCheckDownPoint", corny.transform).transform.localPosition = new Vector3(-0.7f, 0.2f, 0);
        Effects(body.transform);
        controller._corny = pet;

        var player = GameObject.Find("PreLoadPlayer").transform.Find("Player");
        controller._player = player.GetComponent<PlayerController>();
        pet._player = player.Find("Jack").GetComponent<Player>();
        return root;
    }

    static void Feet(GameObject go, float radius)
    {
        var circle = go.AddComponent<CircleCollider2D>();
        StandIn.Host.SetRadius(circle, radius);
        circle.offset = new Vector2(0, radius);
    }

    /// <summary>A trigger box of the given layer with its check script <typeparamref name="T"/>, at <paramref name="at"/> under <paramref name="parent"/>.</summary>
    public static GameObject Check<T>(string name, Transform parent, Vector2 at, Vector2 size, string layer) where T : Component
    {
        var go = Scenes.Make(name, parent);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.localPosition = at;
        var box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = size;
        go.AddComponent<T>();
        return go;
    }

    // Every sound the prefab's inspector names.
    static void Clips(Component c)
    {
        foreach (var f in c.GetType().GetFields())
            if (f.FieldType == typeof(AudioClip)) f.SetValue(c, Scenes.Clip(f.Name));
    }

    // The effects under the body: the toynize wave (with its sound), the fanfare's particles, the bubbles.
    static void Effects(Transform body)
    {
        var effects = Scenes.Make<AudioSource>("Effects", body).transform;
        effects.GetComponent<AudioSource>().clip = Scenes.Clip("Toynize");
        Scenes.Make<AudioSource>("Toynize Effect", effects, false);
        var fanfare = Scenes.Make("Fanfare Effect", effects).transform;
        Scenes.Make<ParticleSystem>("Confetti", fanfare);
        Scenes.Make<ParticleSystem>("Stars", fanfare);
        foreach (var name in new[] { "Damaged Effect", "ToynizeSpeak", "Crash Effect", "SpiderWeb Effect", "Player Toynize Effect" })
            Scenes.Make(name, effects, false);
    }
}
