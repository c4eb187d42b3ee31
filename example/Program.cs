// The start: builds the Intro scene as Unity would load it, runs it as a player would and prints what
// the player sees happen, up to the scene that loads next.
using System;
using System.Linq;
using StandIn;
using UnityEngine;

public static class Program
{
    static IntroUIManager _ui;

    public static void Main()
    {
        Host.RegisterScene("Intro", () => _ui = Scenes.BuildIntro());
        Host.RegisterScene("Story", () => { });
        Host.RegisterScene("EpisodeSelect", () => { });
        Host.LoadFirstScene("Intro");
        Host.Step();

        Console.WriteLine("Scene: " + Host.ActiveScene);
        Console.WriteLine("Language: " + PlayerPrefs.GetString("Language") + (_ui._languageWindow.activeSelf ? " (the language window is open)" : ""));
        Console.WriteLine("Music: " + _ui.BGM.clip.name + (_ui.BGM.isPlaying ? ", playing" : ""));

        // The language is chosen: the window's OK closes it, as its button is wired in the scene.
        _ui.SelectLanguage("English");
        _ui._languageWindow.SetActive(false);
        Console.WriteLine("Language chosen: " + PlayerPrefs.GetString("Language"));

        // A touch on the screen plays the intro; the intro's last animation event opens the buttons.
        Host.Tap("Touch");
        Console.WriteLine("Touched: 'touch any' hidden = " + !_ui.TouchAny.activeSelf + ", falling sound = " + _ui.FallingSound.isPlaying);
        Host.Run(3.6f);
        Console.WriteLine("Title shown: " + _ui.Title.activeSelf);
        _ui.OpenCanvas1();
        Host.Run(1.1f);
        Console.WriteLine("Buttons shown: " + _ui._Canvas1.activeSelf + ", music: " + _ui.BGM.clip.name);

        // Continue: no ad network here, so the game goes on at once.
        _ui.OnStartBtnClick();
        Console.WriteLine("Continue pressed, music: " + _ui.BGM.clip.name);
        Host.Run(0.2f);
        Console.WriteLine("Next scene: " + Host.ActiveScene);
        Console.WriteLine("Kept: " + string.Join(", ", new[] { "PreLoadPlayer", "PreLoadPet", "BGM_Controller" }
            .Where(n => GameObject.Find(n) != null)));
    }
}
