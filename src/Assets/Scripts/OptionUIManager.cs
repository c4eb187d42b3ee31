/*
 * Drives the options panel. On enable it loads the saved music and effect volumes into the two
 * sliders, and the slider callbacks apply volumes live. The quit, retry and cancel buttons save
 * both slider values to PlayerPrefs. Quit and retry also restore time scale, return the player and
 * pet from toy form, park both under PreLoad holder objects and deactivate them. Quit then loads
 * StageSelect, while retry reloads the current stage behind a loading window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class OptionUIManager : MonoBehaviour
{
    public Slider _sliderMusic, _sliderEffectSound;
    /// <summary>
    /// The last values applied; the buttons save the sliders' own values, not these fields.
    /// </summary>
    public float _sliderMusicVol, _sliderEffectSoundVol;

    AudioSource _BGMController;
    /// <summary>
    /// Filled on the first SlideEffectSound call and reused afterwards, so sources created later
    /// keep their old volume.
    /// </summary>
    AudioSource[] _allSoundObjects;

    public GameObject _loadingWindow;
    System.Text.StringBuilder sb;

    void OnEnable()
    {
        _sliderMusicVol = PlayerPrefs.GetFloat("SliderMusic", 1f);
        _sliderEffectSoundVol = PlayerPrefs.GetFloat("SliderEffectSound", 1f);

        _sliderMusic.value = _sliderMusicVol;
        _sliderEffectSound.value = _sliderEffectSoundVol;

        _BGMController = GameObject.Find("BGM_Controller").GetComponent<AudioSource>();
    }

    public void SlideMusic(float vol)
    {
        _sliderMusicVol = vol;

        if (_BGMController != null)
        {
            _BGMController.volume = _sliderMusicVol;
        }
    }

    public void SlideEffectSound(float vol)
    {
        _sliderEffectSoundVol = vol;

        // FindObjectsOfType returns only active objects, so the toynize effects and the
        // stage-clear board's sounds are switched on just long enough for their AudioSources to be
        // captured, then switched back off.
        if (_allSoundObjects == null)
        {
            GameObject _jackToynizeEffect = null, _cornyToynizeEffect = null;
            AudioSource[] _stageClearSounds = null;

            if (GameObject.Find("Player") != null)
            {
                _jackToynizeEffect = GameObject.Find("Player").transform.FindChild("Effects").FindChild("Toynize Effect").gameObject;
                _cornyToynizeEffect = GameObject.Find("Pet").transform.FindChild("Effects").FindChild("Toynize Effect").gameObject;

                _jackToynizeEffect.SetActive(true);
                _cornyToynizeEffect.SetActive(true);
            }

            if (GameObject.Find("Stage Clear Board") != null)
            {
                _stageClearSounds = GameObject.Find("Stage Clear Board").transform.GetComponentsInChildren<AudioSource>(true);

                for (int i = 0; i < _stageClearSounds.Length; i++)
                {
                    _stageClearSounds[i].gameObject.SetActive(true);
                }
            }

            _allSoundObjects = FindObjectsOfType<AudioSource>();

            if (_jackToynizeEffect != null)
            {
                _jackToynizeEffect.SetActive(false);
                _cornyToynizeEffect.SetActive(false);
            }

            if (_stageClearSounds != null)
            {
                for (int i = 0; i < _stageClearSounds.Length; i++)
                {
                    _stageClearSounds[i].gameObject.SetActive(false);
                }
            }
        }

        for (int i = 0; i < _allSoundObjects.Length; i++)
        {
            // BGM_Controller is skipped so the music keeps the music slider's volume.
            if (_allSoundObjects[i].name.Equals("BGM_Controller") == false)
            {
                _allSoundObjects[i].volume = _sliderEffectSoundVol;
            }
        }
    }

    public void OnQuitBtnClick()
    {
        // Undoes a pause (time scale 0) so the next scene runs at normal speed.
        Time.timeScale = 1f;

        PlayerController _player = GameObject.Find("Player").GetComponent<PlayerController>();
        CornyController _corny = GameObject.Find("Pet").GetComponent<CornyController>();

        // An inactive Jack child means the player is in toy form; NonPos turns it back, with
        // _isClickedFromOption true only for that call. The pet check below does the same through
        // Nontoynize.
        if (GameObject.Find("Player").transform.FindChild("Jack").gameObject.activeSelf == false)
        {
            _player._isClickedFromOption = true;
            _player.NonPos();
            _player._isClickedFromOption = false;
        }

        if (GameObject.Find("Pet").transform.FindChild("Corny").gameObject.activeSelf == false)
        {
            _corny._isClickedFromOption = true;
            _corny.Nontoynize();
            _corny._isClickedFromOption = false;
        }

        GameObject _toynizeArea = GameObject.Find("Toynize Trigger");

        _player.transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
        _corny.transform.SetParent(GameObject.Find("PreLoadPet").transform);
        _toynizeArea.SetActive(false);

        _player.gameObject.SetActive(false);
        _corny.gameObject.SetActive(false);

        PlayerPrefs.SetFloat("SliderMusic", _sliderMusic.value);
        PlayerPrefs.SetFloat("SliderEffectSound", _sliderEffectSound.value);

        // In the Option scene the BGM clip is left alone; elsewhere it is cleared before leaving.
        if (SceneManager.GetActiveScene().name.Equals("Option") == false)
        {
            if (_BGMController == null)
            {
                _BGMController = GameObject.Find("BGM_Controller").GetComponent<AudioSource>();
            }

            _BGMController.clip = null;
        }

        // The static checkpoint is cleared on quit; retry leaves it untouched.
        GM._checkPointPosition = Vector3.zero;
        SceneManager.LoadScene("StageSelect");
    }

    public void OnRetryBtnClick()
    {
        Time.timeScale = 1f;

        PlayerController _player = GameObject.Find("Player").GetComponent<PlayerController>();
        CornyController _corny = GameObject.Find("Pet").GetComponent<CornyController>();

        if (_player.transform.FindChild("Jack").gameObject.activeSelf == false)
        {
            _player._isClickedFromOption = true;
            _player.NonPos();
            _player._isClickedFromOption = false;
        }


        if (_corny.transform.FindChild("Corny").gameObject.activeSelf == false)
        {
            _corny._isClickedFromOption = true;
            _corny.Nontoynize();
            _corny._isClickedFromOption = false;  
        }

        GameObject _toynizeArea = GameObject.Find("Toynize Trigger");

        _player.transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
        _corny.transform.SetParent(GameObject.Find("PreLoadPet").transform);
        _toynizeArea.SetActive(false);

        _player.gameObject.SetActive(false);
        _corny.gameObject.SetActive(false);

        // Jack's movement flags are set to airborne and falling while the player object is
        // inactive, before the stage reloads.
        Player _Jack = _player.transform.FindChild("Jack").GetComponent<Player>();
        _Jack._isAirControl = true;
        _Jack._isFalling = true;
        _Jack._isGrounded = false;

        PlayerPrefs.SetFloat("SliderMusic", _sliderMusic.value);
        PlayerPrefs.SetFloat("SliderEffectSound", _sliderEffectSound.value);

        // Scene names follow Ep{episode}_stage{stage}, as built in Loading. The last character
        // gives the stage and index 2 gives the episode, each by subtracting 48, the code of '0'.
        // Ep2_stage3 gives episode 2, stage 3, and Ep1_stage10 ends in '0', which is mapped to 10.
        // Only single-digit episodes and stages 1 to 10 parse this way.
        char[] _sceneName = SceneManager.GetActiveScene().name.ToCharArray();

        int episodeNumber, stageNumber;

        stageNumber = _sceneName[_sceneName.Length - 1] - 48;
        if (stageNumber == 0) stageNumber = 10;
        
        episodeNumber = _sceneName[2] - 48;

        StartCoroutine(Loading(episodeNumber, stageNumber));
    }

    public void OnCancleBtnClick()
    {
        PlayerPrefs.SetFloat("SliderMusic", _sliderMusic.value);
        PlayerPrefs.SetFloat("SliderEffectSound", _sliderEffectSound.value);

        // Saves the volumes and calls MainCamera.DownMovingCamera with this panel; no scene change
        // happens here.
        Camera.main.GetComponent<MainCamera>().DownMovingCamera(this.gameObject);
    }

    IEnumerator Loading(int episodeNumber, int stageNumber)
    {
        // 배너 광고 노출
        AdsManager.Instance.ShowBannerAds();

        _loadingWindow.SetActive(true);

        // Stage N turns on the N-th child of Stage Number, so stage 10 uses index 9.
        _loadingWindow.transform.FindChild("Stage Number").GetChild(stageNumber - 1).gameObject.SetActive(true);

        sb = new System.Text.StringBuilder();
        sb.AppendFormat("Ep{0}_stage{1}", episodeNumber, stageNumber);

        AsyncOperation scene = SceneManager.LoadSceneAsync(sb.ToString(), LoadSceneMode.Single);
        // Holding activation keeps the loading window and banner up for at least 2 s, even if
        // loading finishes sooner.
        scene.allowSceneActivation = false;

        yield return new WaitForSeconds(2f);

        scene.allowSceneActivation = true;
        AdsManager.Instance.OffBannerAds();

        yield return true;
    }
}
