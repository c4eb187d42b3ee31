/*
 * Runs the stage-clear board. When the player's collider enters its trigger, it makes the player
 * walk to the board through PlayerController.GameClear, replaces the music with the clear and
 * fanfare clips and hides the play UI; the pet leaves toy form when it arrives. The GameClear
 * coroutine pans the camera to the board, lights one bulb per collected bulb and rolls each score
 * row like a slot machine, where any key jumps to the final digits. It then awards a rank saved in
 * PlayerPrefs under the scene name, shows the clear window and pauses once the UI animation ends.
 * The three buttons unpause and pan the camera back to the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StageClear : MonoBehaviour
{
    public GameObject _stageClearWindow; // 스테이지 클리어 창
    /// <summary>
    /// Lit in order from index 0, so their number bounds the bulbCount passed to GameClear.
    /// </summary>
    public GameObject[] _bulbs; // 숫자별로 배치된 전구들
    public GameObject _rank; // 랭크 S, A, B
    public Sprite[] _rankSprites; // 랭크 스프라이트 이미지들

    public Phillip _phillip;

    PlayerController _player;
    CornyController _corny;

    /// <summary>
    /// Only one pan runs at a time, since Update checks _goToBoard first.
    /// </summary>
    bool _goToBoard, _goToPlayer; // 각 객체의 이동

    /// <summary>
    /// Hold the most recently started coroutines so SkipScoring can stop them.
    /// </summary>
    IEnumerator _slotScore, _scoring; // 점수 계산 코루틴

    /// <summary>
    /// Seconds each digit spins before settling; also used to size each row's wait.
    /// </summary>
    float _timer; // 점수계산 전환 시간

    public Animator _UIAnimator;
    public GameObject _clearWindow;

    public AudioClip _clearAudio, _fanfareAudio;

    /// <summary>
    /// Resets the board each time it is enabled: bulbs off, rank hidden and the Jump Point child
    /// off.
    /// </summary>
    void OnEnable()
    {
        for (int i = 0; i < _bulbs.Length; i++)
        {
            _bulbs[i].SetActive(false);
        }

        _timer = 0.5f;
        _goToBoard = false;
        _rank.SetActive(false);
        this.transform.FindChild("Jump Point").gameObject.SetActive(false);
    }

    void Update()
    {
        if (_goToBoard)
        {
            Vector2 _cameraPos = Camera.main.transform.position;
            // The target is 1.5 units right of the board; the camera moves 5 units/s toward it,
            // stops within 0.1 and keeps z at -12. Time.deltaTime makes it stand still while time
            // scale is 0.
            Vector2 _boardDir = (new Vector2(this.transform.position.x + 1.5f, this.transform.position.y) - _cameraPos).normalized;

            if (Vector2.Distance(_cameraPos, this.transform.position + Vector3.right * 1.5f) >= 0.1f)
            {
                Camera.main.transform.position = new Vector3(_cameraPos.x + _boardDir.x * Time.deltaTime * 5f, _cameraPos.y + _boardDir.y * Time.deltaTime * 5f, -12f);
            }
        }
        else if (_goToPlayer)
        {
            Vector2 _cameraPos = Camera.main.transform.position;
            // The target is 2.5 units above the player at 10 units/s; once within 0.1,
            // SetPlaying(false) is called, matching the SetPlaying(true) at the start of
            // GameClear.
            Vector2 _playerDir = (new Vector2(_player.transform.position.x, _player.transform.position.y + 2.5f) - _cameraPos).normalized;

            if (Vector2.Distance(_cameraPos, new Vector2(_player.transform.position.x, _player.transform.position.y + 2.5f)) >= 0.1f)
            {
                Camera.main.transform.position = new Vector3(_cameraPos.x + _playerDir.x * Time.deltaTime * 10f, _cameraPos.y + _playerDir.y * Time.deltaTime * 10f, -12f);
            }
            else
            {
                Camera.main.GetComponent<MainCamera>().SetPlaying(false);
            }
        }
    }

    // 게임 클리어
    public IEnumerator GameClear(int bulbCount, int jellyScore, int hpScore, int timeScore, int bulbScore)
    {
        // Sum of the rows present on the window, shown in Total Score and used for the rank.
        int totalScore = 0;

        _goToBoard = true;

        Camera.main.GetComponent<MainCamera>().SetPlaying(true);

        // bulbCount must not exceed _bulbs.Length. Only objects named exactly Bulb get the squash
        // and the 0.5 s pause; the others light at once.
        for (int i = 0; i < bulbCount; i++)
        {
            GameObject _bulb = _bulbs[i];
            _bulb.SetActive(true);
            _bulb.GetComponent<AudioSource>().Play();

            if (_bulb.name.Equals("Bulb"))
            {
                LeanTween.scale(_bulb, new Vector3(1.6f, 1.2f, 1), 0.2f);
                LeanTween.scale(_bulb, new Vector3(1.2f, 1.6f, 1), 0.2f).setDelay(0.2f);
                LeanTween.scale(_bulb, new Vector3(1f, 1f, 1f), 0.1f).setDelay(0.4f);

                yield return new WaitForSeconds(0.5f);
            }
        }

        GetComponent<AudioSource>().Play();

        if (_stageClearWindow.transform.FindChild("Jelly Score"))
        {
            _scoring = Scoring(_stageClearWindow.transform.FindChild("Jelly Score"), jellyScore);
            StartCoroutine(_scoring);
            totalScore += jellyScore;

            // Waits long enough for every digit to settle plus 0.1 s; with _timer at 0.5 and five
            // digit children that is 2.6 s.
            float playTime = _stageClearWindow.transform.FindChild("Jelly Score").childCount * _timer + 0.1f;

            float time = Time.time;

            while (true)
            {
                float currentTime = Time.time - time;

                // A skip is checked only after the row has run 0.05 s; either a skip or the
                // timeout ends the wait.
                if (currentTime >= 0.05f)
                {
                    if (SkipScoring(_stageClearWindow.transform.FindChild("Jelly Score"), jellyScore))
                    {
                        break;
                    }
                }

                if (currentTime > playTime)
                {
                    break;
                }

                yield return null;
            }
        }

        // Same wait-or-skip pattern as the jelly row; a skip ends only the current row, so each
        // row takes its own key press.
        if (_stageClearWindow.transform.FindChild("HP Score"))
        {
            _scoring = Scoring(_stageClearWindow.transform.FindChild("HP Score"), hpScore);
            StartCoroutine(_scoring);
            totalScore += hpScore;

            float playTime = _stageClearWindow.transform.FindChild("HP Score").childCount * _timer + 0.1f;

            float time = Time.time;

            while (true)
            {
                float currentTime = Time.time - time;

                if (currentTime >= 0.05f)
                {
                    if (SkipScoring(_stageClearWindow.transform.FindChild("HP Score"), hpScore))
                    {
                        break;
                    }
                }

                if (currentTime > playTime)
                {
                    break;
                }

                yield return null;
            }
        }

        if (_stageClearWindow.transform.FindChild("Bulb Score"))
        {
            _scoring = Scoring(_stageClearWindow.transform.FindChild("Bulb Score"), bulbScore);
            StartCoroutine(_scoring);
            totalScore += bulbScore;

            float playTime = _stageClearWindow.transform.FindChild("Bulb Score").childCount * _timer + 0.1f;

            float time = Time.time;

            while (true)
            {
                float currentTime = Time.time - time;

                if (currentTime >= 0.05f)
                {
                    if (SkipScoring(_stageClearWindow.transform.FindChild("Bulb Score"), bulbScore))
                    {
                        break;
                    }
                }

                if (currentTime > playTime)
                {
                    break;
                }

                yield return null;
            }
        }

        if (_stageClearWindow.transform.FindChild("Total Score"))
        {
            _scoring = Scoring(_stageClearWindow.transform.FindChild("Total Score"), totalScore);
            StartCoroutine(_scoring);
            
            float playTime = _stageClearWindow.transform.FindChild("Total Score").childCount * _timer + 0.1f;

            float time = Time.time;

            while (true)
            {
                float currentTime = Time.time - time;

                if (currentTime >= 0.05f)
                {
                    if (SkipScoring(_stageClearWindow.transform.FindChild("Total Score"), totalScore))
                    {
                        break;
                    }
                }

                if (currentTime > playTime)
                {
                    break;
                }

                yield return null;
            }
        }

        // Rank: up to 30000 is C (sprite 0), up to 50000 is B (sprite 1), above that is A (sprite
        // 2). The saved string is the rank plus the bulb count, so 42000 points with 3 bulbs
        // stores "B_3" under the scene's name.
        GetComponent<AudioSource>().Stop();
      
        // 랭크를 동시에 점수 처리
        if (totalScore <= 30000)
        {
            _rank.SetActive(true);
            _rank.GetComponent<SpriteRenderer>().sprite = _rankSprites[0];
            _rank.GetComponent<Animation>().Play();

            PlayerPrefs.SetString(SceneManager.GetActiveScene().name, "C_" + bulbCount);
        }
        else if (totalScore <= 50000)
        {
            _rank.SetActive(true);
            _rank.GetComponent<SpriteRenderer>().sprite = _rankSprites[1];
            _rank.GetComponent<Animation>().Play();

            PlayerPrefs.SetString(SceneManager.GetActiveScene().name, "B_" + bulbCount);
        }
        else if (totalScore > 50000)
        {
            _rank.SetActive(true);
            _rank.GetComponent<SpriteRenderer>().sprite = _rankSprites[2];
            _rank.GetComponent<Animation>().Play();

            PlayerPrefs.SetString(SceneManager.GetActiveScene().name, "A_" + bulbCount);
        }

        _phillip.PlayNextStageAudio();

        yield return new WaitForSeconds(1f);
        _clearWindow.SetActive(true);

        _UIAnimator.SetBool("Appear", true);

        // Waits until layer 0 of the UI animator plays a clip named End, then pauses with time
        // scale 0; the buttons below restore it.
        while (true)
        {
            if (_UIAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name.Equals("End"))
            {
                Time.timeScale = 0f;
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Called each frame of a row's wait; on any key it stops the running roll and writes the final
    /// digits at once. Child i holds the i-th digit from the right, and missing digits become 0: a
    /// score of 420 over five children writes 0, 2, 4, 0, 0 to children 0 to 4.
    /// </summary>
    bool SkipScoring(Transform _targetTransform, int score)
    {
        if (Input.anyKeyDown)
        {
            // Only the latest SlotScore is stopped; earlier ones were already stopped by Scoring.
            StopCoroutine(_slotScore);
            StopCoroutine(_scoring);

            char[] _splitScore = score.ToString().ToCharArray();

            for(int i = 0; i < _targetTransform.childCount; i++)
            {
                Text _text = _targetTransform.GetChild(i).GetComponent<Text>();

                if(_splitScore.Length > i)
                {
                    _text.text = _splitScore[_splitScore.Length - (i + 1)].ToString();
                }
                else
                {
                    _text.text = "0";
                }
            }

            return true;
        }

        return false;
    }

    // 점수 계산
    IEnumerator Scoring(Transform _targetTransform, int score)
    {
        // Settles one digit every _timer seconds, from child 0 (the ones digit) upward. While a
        // digit spins, SlotScore also randomizes every child above it, so unsettled digits keep
        // flickering until their turn.
        char[] _splitScore = score.ToString().ToCharArray();

        for (int i = 0; i < _targetTransform.childCount; i++)
        {
            Text _text = _targetTransform.GetChild(i).GetComponent<Text>();

            _slotScore = SlotScore(_targetTransform, i);
            StartCoroutine(_slotScore);
            yield return new WaitForSeconds(_timer);
            StopCoroutine(_slotScore);

            if (_splitScore.Length > i)
            {
                _text.text = _splitScore[_splitScore.Length - (i + 1)].ToString();
            }
            else
            {
                _text.text = "0";
            }
        }
    }

    // 점수판 계산
    IEnumerator SlotScore(Transform _targetTransform, int index)
    {
        // Writes random digits 0 to 9 into children from index to the last every frame; it never
        // ends unless stopped.
        while(true)
        {
            for(int i = index; i < _targetTransform.childCount; i++)
            {
                Text _text = _targetTransform.GetChild(i).GetComponent<Text>();

                int _randomDigit = Random.Range(0, 10);

                _text.text = _randomDigit.ToString();
            }
            yield return null;
        }
    }

protected void OnTriggerEnter2D(Collider2D collision)
    {
        // The _player null check lets the clear sequence start only once, even if more player
        // colliders enter.
        if (collision.transform.parent.GetComponent<PlayerController>() != null && _player == null)
        {
            _player = GameObject.Find("Player").GetComponent<PlayerController>();
            _player.GameClear(this.transform, "WalkToStageClear", false);

            // Fanfare
            GameObject _bgmController = GameObject.Find("BGM_Controller");

            if (_bgmController != null)
            {
                _bgmController.GetComponent<AudioSource>().Stop();
                // Both clips play as one-shots on the stopped BGM source, so they sound together.
                _bgmController.GetComponent<AudioSource>().PlayOneShot(_clearAudio);
                _bgmController.GetComponent<AudioSource>().PlayOneShot(_fanfareAudio);
            }

            _UIAnimator.SetBool("Hide", true);
        }

        // The pet leaves toy form only on its first arrival, guarded by the _corny null check.
        if (collision.transform.parent.GetComponent<CornyController>() != null && _corny == null)
        {
            _corny = GameObject.Find("Pet").GetComponent<CornyController>();
            _corny.Nontoynize();
        }
    }

    /// <summary>
    /// The three buttons differ only in what they pass to PlayerController.GameClear: next stage
    /// passes "WalkToNextStage" with true, select the same name with false, and retry only the
    /// board transform. Each restores time scale first so the deltaTime-driven pan in Update can
    /// move.
    /// </summary>
    public void OnNextStageBtnClick()
    {
        Time.timeScale = 1f;
        _clearWindow.SetActive(false);

        _goToBoard = false;
        _goToPlayer = true;
        _player.GameClear(this.transform, "WalkToNextStage", true);
    }

    public void OnSelectBtnClick()
    {
        Time.timeScale = 1f;
        _clearWindow.SetActive(false);

        _goToBoard = false;
        _goToPlayer = true;
        _player.GameClear(this.transform, "WalkToNextStage", false);
    }

    public void OnRetryBtnClick()
    {
        Time.timeScale = 1f;
        _clearWindow.SetActive(false);

        _goToBoard = false;
        _goToPlayer = true;
        _player.GameClear(this.transform);
    }
}
