// Stand-ins for the engine plug-ins the scripts use: the tween libraries (LeanTween sets the end value at
// once; iTween reaches it after the given time, then sends "oncomplete"), Google Play Games sign-in (does
// nothing) and the Google Play services bindings (empty types that nothing calls).
using System.Collections;

public class LTDescr
{
    internal System.Action back;

    /// <summary>A tween there and back the given times ends where it began (endless, it is left at its end).</summary>
    public LTDescr setLoopPingPong(int loops = -1)
    {
        if (loops > 0) back?.Invoke();
        return this;
    }
}

public static class LeanTween
{
    public static LTDescr move(GameObjectOrRect target, UnityEngine.Vector3 to, float time)
    {
        if (target.Rect != null) target.Rect.anchoredPosition = to;
        else target.GameObject.transform.position = to;
        return new LTDescr();
    }

    public static LTDescr scale(UnityEngine.GameObject target, UnityEngine.Vector3 to, float time)
    {
        var from = target.transform.localScale;
        target.transform.localScale = to;
        return new LTDescr { back = () => target.transform.localScale = from };
    }

    public static bool isTweening(UnityEngine.GameObject target) => false;

    /// <summary>LeanTween moves a UI object by its anchored position and any other by its position.</summary>
    public struct GameObjectOrRect
    {
        public UnityEngine.GameObject GameObject;
        public UnityEngine.RectTransform Rect;
        public static implicit operator GameObjectOrRect(UnityEngine.GameObject g) => new GameObjectOrRect { GameObject = g, Rect = g.transform as UnityEngine.RectTransform };
        public static implicit operator GameObjectOrRect(UnityEngine.RectTransform r) => new GameObjectOrRect { GameObject = r.gameObject, Rect = r };
    }
}

public static class iTween
{
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void ScaleTo(UnityEngine.GameObject target, UnityEngine.Vector3 scale, float time) => ScaleTo(target, Hash("scale", scale, "time", time));

    public static void ScaleTo(UnityEngine.GameObject target, Hashtable args)
    {
        float time = args["time"] is float t ? t : 1f;
        UnityEngine.Engine.After(time, () =>
        {
            if (target == null) return;
            target.transform.localScale = (UnityEngine.Vector3)args["scale"];
            if (args["oncomplete"] is string message) target.SendMessage(message);
        });
    }

    /// <summary>Rotates from the given angles back to the present rotation: the end value is the present one.</summary>
    public static void RotateFrom(UnityEngine.GameObject target, UnityEngine.Vector3 rotation, float time) { }

    /// <summary>Shaking ends where it began.</summary>
    public static void ShakePosition(UnityEngine.GameObject target, UnityEngine.Vector3 amount, float time) { }
}

namespace GooglePlayGames
{
    public static class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }
        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }
        public static void Activate() { }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }
    public class PendingResult<T> { }
    public class GoogleApiClient { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class Stats_LoadPlayerStatsResultObject { }
}
