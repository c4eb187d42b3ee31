// The host's part: the kept objects that the Intro scene holds, PreLoadPlayer and PreLoadPet, as their prefabs
// are laid out. Player and Pet wait inactive until a stage's GM places and wakes them.
using UnityEngine;

public static class PreLoad
{
    public static GameObject BuildPlayer()
    {
        var root = Scenes.Make("PreLoadPlayer");
        Scenes.Make("Player", root.transform, false);
        Scenes.Make("Toynize Trigger", root.transform, false);
        return root;
    }

    public static GameObject BuildPet()
    {
        var root = Scenes.Make("PreLoadPet");
        Scenes.Make("Pet", root.transform, false);
        return root;
    }
}
