/*
 * On Start, sets every child audio source except BGM_Controller to the saved effect volume,
 * default 1. The quit button returns to EpisodeSelect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoryCollectUIManager : MonoBehaviour
{
    private void Start()
    {
        AudioSource[] audiosources = GetComponentsInChildren<AudioSource>();
        float volume = PlayerPrefs.GetFloat("SliderEffectSound", 1f);

        for (int i = 0; i < audiosources.Length; i++)
        {
            if (!audiosources[i].name.Equals("BGM_Controller"))
            {
                audiosources[i].volume = volume;
            }
        }
    }

    public void OnQuitBtnClick()
    {
        SceneManager.LoadScene("EpisodeSelect");
    }
}
