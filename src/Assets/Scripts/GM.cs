/*
 * Runs a stage scene: it re-places the preloaded player and pet at the stage start or saved
 * checkpoint, wires up the camera, music and volume options, and then serves UI and gameplay
 * calls. Each frame Update eases the camera field of view toward a zoom level. Compare picks and
 * highlights the closest pullable toy for the player. Stage clear, game over, tutorial dialogue,
 * daily-record popups and stage loading are driven from here. The static checkpoint outlives scene
 * loads, so OnEnable reads it and CallStageClear clears it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text;

public class GM : MonoBehaviour
{
    /// <summary>
    /// Toys that Compare checks each call; BorderArray is rebuilt in OnEnable to this length.
    /// </summary>
    public GameObject[] tools;
    public GameObject[] PosGrounds;
    public GameObject[] BorderArray;

    [HideInInspector]
    public bool BorderCan = true;

    [HideInInspector]
    public bool CanPos;

    /// <summary>
    /// Index into Camera_Origin_Size, giving the field of view that Update eases toward.
    /// </summary>
    public int Camera_Level = 2;

    public int cast_count;

    public int[] Camera_Origin_Size;

    Player _player;
    Corny _corny;

    public GameObject _optionWindow;
    public GameObject _gameoverWindow;

    public Slider _sliderMusic;
    public Slider _sliderEffectSound;
    public Slider _sliderHealth;

    public GameObject _bulbCollection;
    public GameObject _jellyCollection;
    public Sprite _bulbImage;

    int _bulbCount;
    int _amountJellyInGame;
    int _amountJellyInStage;

    public StateUIManager _stateWindow;

    //클리어 창
    public GameObject _stageClearWindow;

    //튜토리얼 창
    public GameObject _tutorialWindow;

    //상점 기록 창
    public GameObject _dailyRecordWindow;

    //로딩 창
    public GameObject _loadingWindow;

    //카메라 
    Camera _mainCamera;

    //Get Stage Name
    StringBuilder sb;

    //Gameover Effect Sound
    public AudioClip _gameoverEffectSound;

    /// <summary>
    /// Static, so it survives scene reloads; Vector3.zero means "no checkpoint, use LocatePlayer as
    /// placed".
    /// </summary>
    public static Vector3 _checkPointPosition;

    void OnEnable()
    {
        AdsManager.Instance.OffBannerAds();

        Transform lp = GameObject.Find("LocatePlayer").transform;
        // A checkpoint left by an earlier run of this stage moves the spawn marker there.
        if (_checkPointPosition != Vector3.zero)
            lp.position = _checkPointPosition;

        GameObject preload_Player = GameObject.Find("PreLoadPlayer").transform.FindChild("Player").gameObject;
        GameObject preload_Trigger = GameObject.Find("PreLoadPlayer").transform.FindChild("Toynize Trigger").gameObject;
        GameObject preload_Pet = GameObject.Find("PreLoadPet").transform.FindChild("Pet").gameObject;

        // The preloaded objects are switched off before being moved and switched on again, so
        // their components' OnEnable runs again at the new position.
        if (preload_Player.activeSelf)
        {
            preload_Player.SetActive(false);
            preload_Trigger.SetActive(false);
        }
        if (preload_Pet.activeSelf)
        {
            preload_Pet.SetActive(false);
        }

        preload_Player.transform.position = lp.position;
        preload_Pet.transform.position = lp.position;
        preload_Player.SetActive(true);
        preload_Trigger.SetActive(true);
        preload_Pet.SetActive(true);

        _player = preload_Player.transform.FindChild("Jack").GetComponent<Player>();
        _corny = preload_Pet.transform.FindChild("Corny").GetComponent<Corny>();

        //Set Pet, Player Direction
        _player._transform.localEulerAngles = lp.localEulerAngles;
        // A Y rotation of exactly 0 on the spawn marker means facing left; any other angle means
        // facing right.
        if (_player._transform.localEulerAngles.y == 0)
            _player._facingLeft = true;
        else
            _player._facingLeft = false;

        _corny._transform.localEulerAngles = lp.localEulerAngles;
        if (_corny._transform.localEulerAngles.y == 0)
            _corny._facingLeft = true;
        else
            _corny._facingLeft = false;

        lp.gameObject.SetActive(false);

        // Sized to tools so Compare can pack every toy into it in the worst case.
        BorderArray = new GameObject[tools.Length];

        _mainCamera = Camera.main;
        Transform _cam = Camera.main.transform;
        _cam.GetComponent<MainCamera>().SetPlayerCamera(preload_Player);

        _cam.FindChild("FadeOutRight").gameObject.SetActive(false);
        _cam.FindChild("FadeOutLeft").gameObject.SetActive(false);

        // The fade panels are parked 30 units to either side, and 1 unit forward, of the camera
        // until FadeOutCamera shows and animates them.
        _cam.FindChild("FadeOutRight").Translate(new Vector3(30, 0, 1));
        _cam.FindChild("FadeOutLeft").Translate(new Vector3(-30, 0, 1));

        //옵션 초기화
        InitOption();

        //배경음 BGM Controller로 넘기기
        if(!SceneManager.GetActiveScene().name.Equals("EpisodeSelection"))
        {
            GameObject.Find("BGM_Controller").GetComponent<AudioSource>().clip = GetComponent<AudioSource>().clip;
            GameObject.Find("BGM_Controller").GetComponent<AudioSource>().Play();
        }
        else
        {
            if (GameObject.Find("BGM_Controller").GetComponent<AudioSource>().clip == null)
            {
                GameObject.Find("BGM_Controller").GetComponent<AudioSource>().clip = GetComponent<AudioSource>().clip;
                GameObject.Find("BGM_Controller").GetComponent<AudioSource>().Play();
            }
        }
    }

    void Update()
    {
        // Moves 0.3 per frame toward the target, so the zoom speed depends on frame rate. Example:
        // from 60 to a target of 54 takes 20 frames.
        if (_mainCamera.fieldOfView > Camera_Origin_Size[Camera_Level])
            _mainCamera.fieldOfView -= 0.3f;
        if (_mainCamera.fieldOfView < Camera_Origin_Size[Camera_Level])
            _mainCamera.fieldOfView += 0.3f;
    }

    /// <summary>
    /// True when either the player or the pet has no target.
    /// </summary>
    public bool CheckTargetOfDefaultAndPet()
    {
        if (_player.GetTarget() == null || _corny.GetTarget() == null)
            return true;
        else
            return false;
    }
    public void SyncAnimationOfPet()
    {
        _corny.SyncAnimation();
    }

    /// <summary>
    /// Shows the function button with the icon child whose name matches the toy ("Cart", "Sticky"
    /// or "Tenny") and makes that icon the button's graphic. A null toy hides the button and all
    /// three icons. Any other name hides only the button.
    /// </summary>
    public void SetScript(GameObject toy, GameObject functionButton)
    {
        Button _functionBtn = functionButton.GetComponent<Button>();
        if (toy == null)
        {
            _functionBtn.gameObject.SetActive(false);
            _functionBtn.transform.FindChild("Cart").gameObject.SetActive(false);
            _functionBtn.transform.FindChild("Sticky").gameObject.SetActive(false);
            _functionBtn.transform.FindChild("Tenny").gameObject.SetActive(false);
        }
        else
        {
            _functionBtn.gameObject.SetActive(true);
            if (toy.name.Equals("Cart"))
            {
                _functionBtn.transform.FindChild("Cart").gameObject.SetActive(true);
                _functionBtn.targetGraphic = _functionBtn.transform.FindChild("Cart").GetComponent<Image>();
            }
            else if (toy.name.Equals("Sticky"))
            {
                _functionBtn.transform.FindChild("Sticky").gameObject.SetActive(true);
                _functionBtn.targetGraphic = _functionBtn.transform.FindChild("Sticky").GetComponent<Image>();
            }
            else if (toy.name.Equals("Tenny"))
            {
                _functionBtn.transform.FindChild("Tenny").gameObject.SetActive(true);
                _functionBtn.targetGraphic = _functionBtn.transform.FindChild("Tenny").GetComponent<Image>();
            }
            else
            {
                _functionBtn.gameObject.SetActive(false);
            }
        }
    }

    public void ChangeImageOfStateWindow(string target, GameObject toy)
    {
        _stateWindow.SetState(target, toy);
    }

    /// <summary>
    /// Returns the pullable toy closest to the player, or null when none passes BorderCheck, and
    /// raises that toy's sorting order so it is drawn in front.
    /// </summary>
    public GameObject Compare()
    {
        int borderCount = 0;
        //당길 수 있는 장난감 찾기
        for (int i = 0; i < tools.GetLength(0); ++i)
        {
            // Passing toys are packed at the front of BorderArray. Failing ones null slot i, which
            // is never below borderCount, so packed entries are kept.
            if (tools[i].GetComponent<Toy>().BorderCheck() == true)
            {
                BorderArray[borderCount] = tools[i];
                borderCount++;
            }
            else
            {
                BorderArray[i] = null;
            }
        }

        GameObject target = BorderArray[0];
        //당길 수 있는 장난감 중 가장 가까운 장난감 찾기
        for (int i = 0; i < borderCount; ++i)
        {
            // Distance is taken in 2D between each toy's "Center" child and the player's center.
            float Dis_Player_Target =
                Vector2.Distance(target.transform.FindChild("Center").position, _player._center.position);
            float Dis_Player_BorderArray =
                Vector2.Distance(BorderArray[i].transform.FindChild("Center").position, _player._center.position);
            if (Dis_Player_Target > Dis_Player_BorderArray)
                target = BorderArray[i];
        }

        //가장 가까운 장난감 강조(레이어의 순서를 한 칸 앞당기기)
        if (target == null)
            return null;
        // OrderInLayer_Con marks a toy as raised, so the +17 is applied once and undone once. The
        // pulse scales to 1.3 and back over 0.15 s, unless a tween is already running.
        if (target.GetComponent<Toy>().OrderInLayer_Con == 0)
        {
            target.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder += 17;
            target.GetComponent<Toy>().OrderInLayer_Con = 1;
            if (!LeanTween.isTweening(target.transform.GetChild(0).gameObject))
                LeanTween.scale(target.transform.GetChild(0).gameObject, new Vector3(1.3f, 1.3f, 1f), 0.15f).setLoopPingPong(1);
        }

        //가장 가까운 장난감을 제외한 다른 장난감들은 원래의 레이어 순서로 전환
        for (int i = 0; i < borderCount; ++i)
        {
            // Lowers any other candidate still raised from an earlier call, restoring its original
            // order.
            if (BorderArray[i] != target && BorderArray[i].GetComponent<Toy>().OrderInLayer_Con == 1)
            {
                BorderArray[i].transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder -= 17;
                BorderArray[i].GetComponent<Toy>().OrderInLayer_Con = 0;
            }
        }
        // CanPos asks for one extra pulse on the current target and is cleared once used.
        if (CanPos)
        {
            if (!LeanTween.isTweening(target.transform.GetChild(0).gameObject))
                LeanTween.scale(target.transform.GetChild(0).gameObject, new Vector3(1.3f, 1.3f, 1f), 0.15f).setLoopPingPong(1);
            CanPos = false;
        }
        return target;
    }

    /// <summary>
    /// Loads the saved slider values, defaulting to 1.0, and applies them to the BGM and to every
    /// active object with an AudioSource.
    /// </summary>
    public void InitOption()
    {
        float _music = PlayerPrefs.GetFloat("SliderMusic", 1.0f);
        float _effectSound = PlayerPrefs.GetFloat("SliderEffectSound", 1.0f);

        _sliderMusic.value = _music;
        _sliderEffectSound.value = _effectSound;

        GameObject _bgm = GameObject.Find("BGM_Controller");
        if (_bgm != null)
            _bgm.GetComponent<AudioSource>().volume = _music;

        // FindObjectsOfType returns only active objects, so the Toynize effect is switched on just
        // long enough to get its volume set, then switched off.
        _player._transform.parent.FindChild("Effects").FindChild("Toynize Effect").gameObject.SetActive(true);
        GameObject[] _effectSounds = FindObjectsOfType<GameObject>();
        foreach (GameObject _effect in _effectSounds)
        {
            if (_effect.activeInHierarchy && _effect.GetComponent<AudioSource>() != null && !_effect.name.Equals("BGM_Controller"))
                _effect.GetComponent<AudioSource>().volume = _effectSound;
        }
        _player._transform.parent.FindChild("Effects").FindChild("Toynize Effect").gameObject.SetActive(false);
    }

    public void OnOptionBtnClick()
    {
        _mainCamera.GetComponent<MainCamera>().UpMovingCamera(_optionWindow);
    }

    public void GoToNextStage()
    {
        // Time is restored first; the game over screen sets it to 0, and Loading's WaitForSeconds
        // would never end at that scale.
        Time.timeScale = 1f;
        if (!_corny.gameObject.activeSelf)
            _corny._transform.parent.GetComponent<CornyController>().Nontoynize();
        // Moves the pet back under its preload container, where the next scene's OnEnable finds
        // it.
        _corny._transform.parent.SetParent(GameObject.Find("PreLoadPet").transform);

        // Reads the scene name as digits. Example: "Ep1_stage3" gives episode '1' at index 2 and
        // stage '3' at the end, so 3 becomes 4 and Loading opens "Ep1_stage4". A name ending in
        // '0' goes to "StageSelect" instead.
        char[] str = SceneManager.GetActiveScene().name.ToCharArray();
        int stage = str[str.Length - 1] - 48;
        if (stage == 0)
        {
            SceneManager.LoadScene("StageSelect");
            return;
        }
        ++stage;
        int ep = str[2] - 48;
        
        StartCoroutine(Loading(ep, stage));
    }

    public void GoToRetryStage()
    {
        Time.timeScale = 1f;
        if (!_corny.gameObject.activeSelf)
            _corny._transform.parent.GetComponent<CornyController>().Nontoynize();
        _corny._transform.parent.SetParent(GameObject.Find("PreLoadPet").transform);

        char[] str = SceneManager.GetActiveScene().name.ToCharArray();
        // A name ending in '0' is read as stage 10. Example: "Ep2_stage10" reloads "Ep2_stage10".
        int stage = str[str.Length - 1] - 48;
        if (stage == 0)
        {
            stage = 10;
        }
        int ep = str[2] - 48;
        StartCoroutine(Loading(ep, stage));
    }
    
    public void GoToHome()
    {
        Time.timeScale = 1;
        // Saves the option sliders so InitOption restores them in later scenes.
        PlayerPrefs.SetFloat("SliderMusic", _sliderMusic.value);
        PlayerPrefs.SetFloat("SliderEffectSound", _sliderEffectSound.value);
        
        // An inactive player object is reverted with NonPos and the preload root hidden. The pet
        // is handled the same way with Nontoynize.
        if (!_player.gameObject.activeSelf)
        {
            _player._transform.parent.GetComponent<PlayerController>().NonPos();
            _player._transform.parent.gameObject.SetActive(false);
        }
        
        if (!_corny.gameObject.activeSelf)
        {
            _corny._transform.parent.GetComponent<CornyController>().Nontoynize();
            _corny._transform.parent.gameObject.SetActive(false);
        }

        //배경음 Clear
        GameObject.Find("BGM_Controller").GetComponent<AudioSource>().clip = null;

        SceneManager.LoadScene("StageSelect");
    }

    public void CheckPlayerHealth()
    {
        if (_sliderHealth.value <= 0)
        {
            // Freezes the game with timeScale 0 behind the game over window.
            Gameover();
        }
    }

    public void Gameover()
    {
        _gameoverWindow.SetActive(true);
        Time.timeScale = 0;
    }

    /// <summary>
    /// Each score is counted only if its row exists in the clear window; otherwise it stays 0.
    /// Example: 12 jellies give 4800, 0.5 health gives 10000, a flat time score of 1000, and 2
    /// bulbs give 10000.
    /// </summary>
    public void CallStageClear()
    {
        int jellyScore = 0;
        int hpScore = 0;
        int timeScore = 0;
        int bulbScore = 0;

        GameObject _clearUI = _stageClearWindow.transform.FindChild("Stage Clear Canvas").FindChild("Stage Clear Window").gameObject;

        // Adds this stage's jellies to a running total kept across sessions.
        PlayerPrefs.SetInt("TotalJelly", PlayerPrefs.GetInt("TotalJelly", 0) + _amountJellyInStage);

        if (_clearUI.transform.FindChild("Jelly Score"))
            jellyScore = _amountJellyInStage * 400;

        if (_clearUI.transform.FindChild("HP Score"))
            hpScore = (int)(_sliderHealth.value * 20000);

        if (_clearUI.transform.FindChild("Time Score"))
            timeScore = 1000;

        if (_clearUI.transform.FindChild("Bulb Score"))
            bulbScore = _bulbCount * 5000;

        StartCoroutine(_stageClearWindow.GetComponent<StageClear>().GameClear(_bulbCount, jellyScore, hpScore, timeScore, bulbScore));

        // Clearing the checkpoint makes the next entry into a stage start at LocatePlayer.
        _checkPointPosition = Vector3.zero;
    }

    public void UpdateBulb()
    {
        // At most three bulbs count. Each fills the next slot in _bulbCollection with the bulb
        // sprite at full opacity, so at least three child slots are needed.
        if (_bulbCount < 3)
        {
            _bulbCollection.transform.GetChild(_bulbCount).GetComponent<Image>().sprite = _bulbImage;
            _bulbCollection.transform.GetChild(_bulbCount).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            ++_bulbCount;
        }
    }

    public void UpdateJelly()
    {
        // The on-screen label holds the stage count and is parsed back each time. int.Parse throws
        // if it does not hold an integer.
        int _currGetJelly = int.Parse(_jellyCollection.transform.FindChild("Amount Jelly").GetComponent<Text>().text) + 1;
        _jellyCollection.transform.FindChild("Amount Jelly").GetComponent<Text>().text = _currGetJelly.ToString();
        ++_amountJellyInGame;
        _amountJellyInStage = _currGetJelly;
    }

    public void FadeOutCamera()
    {
        _mainCamera.transform.FindChild("FadeOutRight").gameObject.SetActive(true);
        _mainCamera.transform.FindChild("FadeOutLeft").gameObject.SetActive(true);


        _mainCamera.transform.FindChild("FadeOutRight").gameObject.GetComponent<Animation>().Play();
        _mainCamera.transform.FindChild("FadeOutLeft").gameObject.GetComponent<Animation>().Play();
    }

    public void FadeOutAlpha()
    {
        _mainCamera.transform.FindChild("FadeOutAlpha").gameObject.SetActive(true);
        _mainCamera.transform.FindChild("FadeOutAlpha").gameObject.GetComponent<Animation>().Play();
    }

    /// <summary>
    /// Children from index 1 to childCount-2 are speaker portraits named after NPC.Speaker values;
    /// the first and last child are skipped. The matching portrait is shown and animated, and the
    /// others are hidden. A hide call hides the window and all the portraits.
    /// </summary>
    public void ChangeTutorialImage(string text, bool show, NPC.Speaker speaker = default(NPC.Speaker))
    {
        if (show)
        {
            _tutorialWindow.SetActive(true);
            Text _talk = _tutorialWindow.transform.FindChild("Talk").GetComponent<Text>();
            for (int i = 1; i < _tutorialWindow.transform.childCount - 1; ++i)
            {
                if (speaker.ToString().Equals(_tutorialWindow.transform.GetChild(i).name) &&
                    !_tutorialWindow.transform.GetChild(i).gameObject.activeSelf)
                {
                    _tutorialWindow.transform.GetChild(i).gameObject.SetActive(true);
                    _tutorialWindow.transform.GetChild(i).gameObject.GetComponent<Animator>().SetBool("PlayAnimation", true);
                }
                else if (!speaker.ToString().Equals(_tutorialWindow.transform.GetChild(i).name))
                {
                    _tutorialWindow.transform.GetChild(i).gameObject.SetActive(false);
                }
                else if (_tutorialWindow.transform.GetChild(i).gameObject.activeSelf)
                {
                    // Literal backslash-n sequences become real line breaks before the text is
                    // compared with the current one.
                    if (_talk.text.Equals(text.Replace("\\n", "\n")))
                        _tutorialWindow.transform.GetChild(i).gameObject.GetComponent<Animator>().SetBool("PlayAnimation", false);
                    else
                        _tutorialWindow.transform.GetChild(i).gameObject.GetComponent<Animator>().SetBool("PlayAnimation", true);
                }
            }
            if (_talk.text.Equals(text.Replace("\\n", "\n")))
            {
                _talk.GetComponent<Animator>().SetBool("PlayAnimation", false);
            }
            else
            {
                // The talk sound and text animation play only for a new line of text.
                _tutorialWindow.GetComponent<AudioSource>().Play();
                _talk.GetComponent<Animator>().SetBool("PlayAnimation", true);
            }
            _talk.text = text.Replace(@"\n", "\n");
        }
        else
        {
            _tutorialWindow.SetActive(false);
            for (int i = 1; i < _tutorialWindow.transform.childCount - 1; ++i)
            {
                _tutorialWindow.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    public void SetMatch(float value)
    {
        // In the canvas scaler, 0 matches width and 1 matches height.
        GameObject.Find("UI Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = value;
    }

    public void OnDailyRecord(GameObject title, GameObject subject)
    {
        _dailyRecordWindow.SetActive(true);
        // GetComponentsInChildren skips inactive objects by default, so this hides whatever is
        // showing before the chosen items are turned on.
        Image[] deActiveChild = _dailyRecordWindow.GetComponentsInChildren<Image>();
        for (int i = 0; i < deActiveChild.Length; ++i)
        {
            deActiveChild[i].gameObject.SetActive(false);
        }
        title.SetActive(true);
        subject.SetActive(true);
        // Hides the window after 3 s of scaled time; the string must match OffDailyRecord's name.
        Invoke("OffDailyRecord", 3);
    }

    public void OnDailyRecord(string subject)
    {
        _dailyRecordWindow.SetActive(true);
        Image[] deActiveChild = _dailyRecordWindow.GetComponentsInChildren<Image>();
        for (int i = 0; i < deActiveChild.Length; ++i)
        {
            deActiveChild[i].gameObject.SetActive(false);
        }

        // The named child under child 0's "New Toy" group is shown. The group itself is
        // reactivated, as the loop above may have hidden it.
        GameObject _selected = _dailyRecordWindow.transform.GetChild(0).FindChild("New Toy").gameObject;
        _selected.SetActive(true);
        _selected.transform.FindChild(subject).gameObject.SetActive(true);
        Invoke("OffDailyRecord", 3);
    }

    public void PlayGameOverEffectSound()
    {
        GetComponent<AudioSource>().clip = _gameoverEffectSound;
        GetComponent<AudioSource>().Play();
    }

    void OffDailyRecord()
    {
        _dailyRecordWindow.SetActive(false);
    }

    IEnumerator Loading(int episodeNumber, int stageNumber)
    {
        AdsManager.Instance.ShowBannerAds();
        _loadingWindow.SetActive(true);
        // The loading screen shows stage child stageNumber-1, so stage 10 needs ten children.
        _loadingWindow.transform.FindChild("Stage Number").GetChild(stageNumber - 1).gameObject.SetActive(true);
        sb = new StringBuilder();
        sb.AppendFormat("Ep{0}_stage{1}", episodeNumber, stageNumber);

        AsyncOperation scene = SceneManager.LoadSceneAsync(sb.ToString(), LoadSceneMode.Single);
        // The scene loads in the background but is held from switching until the loading screen
        // has shown for 2 s.
        scene.allowSceneActivation = false;

        yield return new WaitForSeconds(2f);
        scene.allowSceneActivation = true;
        yield return true;
    }
}
