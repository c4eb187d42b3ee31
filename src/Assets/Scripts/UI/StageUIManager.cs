/*
 * Builds one episode's stage-select screen from PlayerPrefs and starts stage loads. On Start it
 * marks cleared stages with their rank and bulb count and unlocks the first uncleared stage. It
 * also shows the episode story once, applies the saved effect volume to child audio sources, and
 * starts the title music if no clip is set. A stage button shows a loading window and activates
 * the Ep{episode}_stage{n} scene after a two-second hold; the other buttons load fixed scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using System.Text;

public class StageUIManager : MonoBehaviour
{
    public int _episode;
    public int _amountOfStage;
    public Transform[] _stages;
    public GameObject _episodeStory;
    public Text _amountOfJelly;
    public GameObject _loadingWindow;
    public AudioClip _titleBGM;

    private int _current;
    private StringBuilder sb;

    private void Start()
    {
        InitStageState();
        // A flag of 0 means the story was never shown. It is set to 1, so the story appears only
        // on the first visit.
        if (PlayerPrefs.GetInt("Episode Story " + _episode, 0).Equals(0))
        {
            _episodeStory.SetActive(true);
            PlayerPrefs.SetInt("Episode Story " + _episode, 1);
        }

        AudioSource[] audiosources = GetComponentsInChildren<AudioSource>();
        float volume = PlayerPrefs.GetFloat("SliderEffectSound", 1f);

        for (int i = 0; i < audiosources.Length; i++)
        {
            // The music source is skipped because its volume comes from the SliderMusic setting
            // instead.
            if (!audiosources[i].name.Equals("BGM_Controller"))
            {
                audiosources[i].volume = volume;
            }
        }

        AudioSource bgmController = GameObject.Find("BGM_Controller").GetComponent<AudioSource>();
        // Title music starts only when no clip is loaded, so music carried over from another scene
        // keeps playing.
        if (bgmController.clip == null)
        {
            bgmController.clip = _titleBGM;
            bgmController.volume = PlayerPrefs.GetFloat("SliderMusic", 1f);
            bgmController.Play();
        }

        _amountOfJelly.text = PlayerPrefs.GetInt("TotalJelly").ToString();
    }

    public void OnStageBtnClick(int stageNumber)
    {
        StartCoroutine(Loading(stageNumber));
    }

    void InitStageState()
    {
        int clearedStageCount = 0;

        for (int i = 0; i < _amountOfStage; i++)
        {
            sb = new StringBuilder();
            sb.AppendFormat("Ep{0}_stage{1}", _episode, i + 1);
            // Records have the form Rank_Bulbs, and the default F_0 means not cleared. For
            // example, B_2 shows Rank B and activates bulbs 0 and 1. A rank other than A, B or C
            // still counts as cleared but shows no rank.
            string record = PlayerPrefs.GetString(sb.ToString(), "F_0");

            if (!record.Equals("F_0"))
            {
                string[] state = record.Split('_');

                _stages[i].FindChild("Clear").gameObject.SetActive(true);
                _stages[i].FindChild("Lock").gameObject.SetActive(false);

                if (state[0].Equals("A"))
                {
                    _stages[i].FindChild("Rank").FindChild("Rank A").gameObject.SetActive(true);
                }
                else if (state[0].Equals("B"))
                {
                    _stages[i].FindChild("Rank").FindChild("Rank B").gameObject.SetActive(true);
                }
                else if (state[0].Equals("C"))
                {
                    _stages[i].FindChild("Rank").FindChild("Rank C").gameObject.SetActive(true);
                }

                // The part after the underscore must parse as an integer, and the Bulbs child
                // needs at least that many children.
                for (int j = 0; j < int.Parse(state[1]); j++)
                {
                    _stages[i].FindChild("Bulbs").GetChild(j).gameObject.SetActive(true);
                }

                clearedStageCount++;
            }
        }

        // The cleared count doubles as the index of the next stage. For example, with 2 of 5
        // cleared, _stages[2] (stage 3) is opened. Nothing opens when all are cleared.
        if (clearedStageCount != _amountOfStage)
        {
            _stages[clearedStageCount].FindChild("Open").gameObject.SetActive(true);
            _stages[clearedStageCount].FindChild("Lock").gameObject.SetActive(false);
        }
    }

    IEnumerator Loading(int stageNumber)
    {
        AdsManager.Instance.ShowBannerAds();
        _loadingWindow.SetActive(true);
        // Stage numbers are 1-based, so stage n shows child n-1.
        _loadingWindow.transform.FindChild("Stage Number").GetChild(stageNumber - 1).gameObject.SetActive(true);

        sb = new StringBuilder();
        sb.AppendFormat("Ep{0}_stage{1}", _episode, stageNumber);

        AsyncOperation scene
            = SceneManager.LoadSceneAsync(sb.ToString(), LoadSceneMode.Single);
        // Activation is held back so the loading window stays up for at least two seconds of
        // scaled time, even if loading finishes sooner.
        scene.allowSceneActivation = false;

        yield return new WaitForSeconds(2f);

        scene.allowSceneActivation = true;

        yield return true;
    }

    public void OnQuitBtnClick()
    {
        SceneManager.LoadScene("EpisodeSelect");
    }

    public void OnDiaryBtnClick()
    {
        SceneManager.LoadScene("AdventureDiary");
    }

    public void OnStoryBtnClick()
    {
        SceneManager.LoadScene("StoryCollection");
    }

    public void OnCollectionBtnClick()
    {
        SceneManager.LoadScene("Collection");
    }
}
