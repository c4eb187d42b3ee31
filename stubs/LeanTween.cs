// Stand-in for the LeanTween plug-in: linear tweens of position, rotation, scale and alpha over scaled time,
// ticked each frame by the engine. Own code, written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LTDescr
{
    internal enum Kind { Move, MoveX, MoveLocalX, Rotate, RotateLocal, Scale, Alpha }

    internal GameObject _target;
    internal Kind _kind;
    internal Vector3 _from, _to;
    internal float _time, _delay, _passed;
    internal bool _begun, _back;
    internal int _id = -1;

    /// <summary>The legs still to run in a ping-pong: -1 for ever, 0 for none after this one.</summary>
    public int loopCount;

    public LTDescr setDelay(float delay) { _delay = delay; return this; }
    public LTDescr setId(uint id) { _id = (int)id; return this; }
    public LTDescr setLoopPingPong() { loopCount = -1; return this; }
    public LTDescr setLoopPingPong(int loops) { loopCount = loops * 2; return this; }

    internal Vector3 Current()
    {
        Transform t = _target.transform;
        switch (_kind)
        {
            case Kind.Move: return t.position;
            case Kind.MoveX: return new Vector3(t.position.x, 0, 0);
            case Kind.MoveLocalX: return new Vector3(t.localPosition.x, 0, 0);
            case Kind.Rotate: return t.eulerAngles;
            case Kind.RotateLocal: return t.localEulerAngles;
            case Kind.Scale: return t.localScale;
            default: return new Vector3(LeanTween.GetAlpha(_target), 0, 0);
        }
    }

    internal void Apply(Vector3 v)
    {
        Transform t = _target.transform;
        switch (_kind)
        {
            case Kind.Move: t.position = v; break;
            case Kind.MoveX: t.position = new Vector3(v.x, t.position.y, t.position.z); break;
            case Kind.MoveLocalX: t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z); break;
            case Kind.Rotate: t.eulerAngles = v; break;
            case Kind.RotateLocal: t.localEulerAngles = v; break;
            case Kind.Scale: t.localScale = v; break;
            default: LeanTween.SetAlpha(_target, v.x); break;
        }
    }

    static float Near(float from, float to) { return from + ((to - from) % 360f + 540f) % 360f - 180f; }

    /// <summary>Moves the tween on by dt; false once it has ended.</summary>
    internal bool Advance(float dt)
    {
        if (!_target) return false;
        if (!_begun)
        {
            if (_delay > dt) { _delay -= dt; return true; }
            dt -= _delay;
            _delay = 0;
            _begun = true;
            _from = Current();
            // A rotation turns the short way round, each angle to within half a turn of where it starts.
            if (_kind == Kind.Rotate || _kind == Kind.RotateLocal)
                _to = new Vector3(Near(_from.x, _to.x), Near(_from.y, _to.y), Near(_from.z, _to.z));
        }
        _passed += dt;
        while (true)
        {
            float k = _time <= 0 ? 1f : Math.Min(1f, _passed / _time);
            Vector3 a = _back ? _to : _from, b = _back ? _from : _to;
            Apply(a + (b - a) * k);
            if (k < 1f) return true;
            if (loopCount == 0) return false;
            if (loopCount > 0 && --loopCount == 0) return false;
            _passed -= _time;
            _back = !_back;
            if (_time <= 0) return true;
        }
    }
}

public class LeanTween : MonoBehaviour
{
    static readonly List<LTDescr> Tweens = new List<LTDescr>();

    static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
    {
        var d = new LTDescr { _target = gameObject, _kind = kind, _to = to, _time = time };
        Tweens.Add(d);
        return d;
    }

    public static LTDescr alpha(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0, 0), time); }
    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Move, to, time); }
    public static LTDescr moveX(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.MoveX, new Vector3(to, 0, 0), time); }
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0, 0), time); }
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Rotate, to, time); }
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.RotateLocal, to, time); }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Scale, to, time); }

    public static void cancel(int uniqueId) { Tweens.RemoveAll(t => t._id == uniqueId); }
    public static void cancelAll() { Tweens.Clear(); }
    public static bool isTweening(GameObject gameObject) { return Tweens.Any(t => ReferenceEquals(t._target, gameObject)); }

    internal static void Tick(float dt)
    {
        foreach (var t in Tweens.ToList())
            if (Tweens.Contains(t) && !t.Advance(dt)) Tweens.Remove(t);
    }

    internal static void DropDestroyed() { Tweens.RemoveAll(t => !t._target); }

    internal static float GetAlpha(GameObject go)
    {
        var sr = go.GetComponent<SpriteRenderer>();
        if (sr != null) return sr.color.a;
        var g = go.GetComponent<UnityEngine.UI.Graphic>();
        return g != null ? g.color.a : 1f;
    }

    internal static void SetAlpha(GameObject go, float a)
    {
        var sr = go.GetComponent<SpriteRenderer>();
        if (sr != null) { var c = sr.color; c.a = a; sr.color = c; }
        var g = go.GetComponent<UnityEngine.UI.Graphic>();
        if (g != null) { var c = g.color; c.a = a; g.color = c; }
    }
}
