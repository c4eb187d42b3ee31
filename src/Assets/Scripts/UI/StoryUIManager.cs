/*
 * Pages through _storyImage one image at a time with next, previous and skip buttons, restarting
 * at page 0 on each enable. Passing the last page or skipping in the Story scene sets the Intro
 * pref to 0 and loads EpisodeSelect. In any other scene the panel hides itself and its current
 * page instead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoryUIManager : MonoBehaviour
{
    public GameObject[] _storyImage;

    private int _current;
    
    private void Start()
    {
        SetSound();
    }

    private void OnEnable()
    {
        _current = 0;

        // Only page 0 is turned on here, and the array needs at least one image.
        _storyImage[_current].SetActive(true);
    }

    public void OnNextBtnClick()
    {
        _current++;

        // _current equals Length only after stepping past the last page. For example, with 3
        // images, next on page 2 gives 3.
        if (_current == _storyImage.Length)
        {
            if (SceneManager.GetActiveScene().name.Equals("Story"))
            {
                PlayerPrefs.SetInt("Intro", 0);
                SceneManager.LoadScene("EpisodeSelect");
            }
            else
            {
                this.gameObject.SetActive(false);
                // Index _current-1 is the last page. _current stays at Length until the next
                // enable resets it.
                _storyImage[_current - 1].SetActive(false);
            }
        }
        else
        {
            _storyImage[_current - 1].SetActive(false);
            _storyImage[_current].SetActive(true);
        }
    }

    public void OnPrevBtnClick()
    {
        // On page 0 the previous button does nothing.
        if (_current != 0)
        {
            _current--;

            _storyImage[_current].SetActive(true);
            _storyImage[_current + 1].SetActive(false);
        }
    }

    public void OnSkipBtnClick()
    {
        if (SceneManager.GetActiveScene().name.Equals("Story"))
        {
            PlayerPrefs.SetInt("Intro", 0);
            SceneManager.LoadScene("EpisodeSelect");
        }
        else
        {
            this.gameObject.SetActive(false);
            _storyImage[_current].SetActive(false);
        }
    }

    void SetSound()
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
}
