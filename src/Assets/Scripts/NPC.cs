/*
 * The base for talking characters. A trigger finds the player, then either hands off to the
 * player's Tutorial walk-in (auto-play NPCs) or shows a blinking cue until the OK button is
 * pressed. The dialogue then runs as a chain of coroutines: StartTalking plays greetings and
 * starts Talking, and Talking starts EndTalking when the last line is passed. Lines are read from
 * LeanLocalization by index and shown in GM's tutorial window. The flags _isPlayingTutorial,
 * _isStartTalking and _isEndTutorial, together with _index, gate the trigger handlers. Subclasses
 * override Talking and Quest to hold the dialogue at a quest line.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Lean.Localization;

public class NPC : Character 
{
	public enum State { Nothing, Toy, Ghost }
	protected Animator _anim;
	public float _distance;
	public float _time;
	public bool _greeting;
	/// <summary>
	/// When true, the NPC can be talked to again after finishing, and EndTalking keeps _player set.
	/// </summary>
	public bool _isRepeat;
	public bool _isAutoPlaying;
	public bool _playDailyRecord;
	public GameObject _titleAdventureDiary;
	public GameObject _subjectAdventureDiary;
	/// <summary>
	/// Each name here is written to PlayerPrefs as 1 when the daily record plays.
	/// </summary>
	public string[] _nameAdventureDiary;

	protected PlayerController _player;
	protected CornyController _corny;
	protected bool _initFacing;
	protected bool _isPlayingTutorial;
	/// <summary>
	/// _text, _auto and _speakerState are read by the same _index. Only _text.Length decides when
	/// talking ends, so the other two need at least that many entries.
	/// </summary>
	public string[] _text;
	public bool[] _auto;
	public Transform _rotateObject;

	// 튜토리얼 이미지 대화하는 상대를 표시하기위한 enum
	public enum Speaker { Jack, Phillip, Oldman, Sticky, Rabbit, Cart, Tenny, Drone, Corny, Carey, Worry }
	public Speaker[] _speakerState;

	protected bool _facingCheck;
	protected bool _isStartTalking;
	protected bool _isTalking;
	protected bool _isAnimation;
	protected bool _isEndTutorial;
	protected int _index;
	protected GM _gm;
	/// <summary>
	/// The player's state saved before the talk, used by EndTalking and by quest steps to restore
	/// control.
	/// </summary>
	protected PlayerController.State _prevState;
	protected GameObject _blinkObject;
	protected Coroutine _blink;
	protected bool _checkBlinkCoroutine;
	protected GameObject _pressButtonInTutorial;

	public State _state;
	public AudioSource _audioSource;
	public AudioClip _newToyAudio;
	public AudioClip _noticeGhostAudio;
	public AudioClip _startTalkingEffectSound;
	public AudioClip _greetingAudio;
	public AudioClip _goodbyeAudio;

	protected LeanLocalization _localization;

	/// <summary>
	/// Every flag and _index is reset on each enable, so a re-enabled NPC can be talked to again.
	/// </summary>
	protected virtual void OnEnable() 
	{
		_transform = transform;
		_initFacing = _facingLeft;
		_isPlayingTutorial = false;
		_isStartTalking = false;
		_isTalking = false;
		_isEndTutorial = false;
		_index = 0;

		_gm = GameObject.Find("GM").GetComponent<GM>();
		_anim = GetComponent<Animator>();
		if(_gm._tutorialWindow.transform.FindChild("Press Button")!= null)
			_pressButtonInTutorial = _gm._tutorialWindow.transform.FindChild("Press Button").gameObject;

		// If there is no Blink Button child, the SpeechBubble child is used as the cue.
		if(transform.FindChild("Blink Button") != null)
		{
			_blinkObject = transform.FindChild("Blink Button").gameObject;
		}
		else
		{
			_blinkObject = transform.FindChild("SpeechBubble").gameObject;
		}
		_corny = GameObject.Find("PreLoadPet").transform.GetChild(0).GetComponent<CornyController>();
		_checkBlinkCoroutine = false;

		// _localization stays unset without this component, and the Talking methods read lines
		// through it.
		if(GetComponent<LeanLocalization>() != null)
		{
			_localization = GetComponent<LeanLocalization>();
			_localization.SetCurrentLanguage(PlayerPrefs.GetString("Language", "English"));
		}
	}

    /// <summary>
    /// 트리거 인식
    /// </summary>
    /// <param name="collider">2d 콜라이더</param>
    protected virtual void OnTriggerEnter2D(Collider2D collider)
	{
		// Only the first player collider registers; the PlayerController sits on the collider's
		// parent. Auto-play NPCs save the player's state and start the walk-in at once.
		if(collider.transform.parent.GetComponent<PlayerController>() != null && _player == null)
		{
			_player = collider.transform.parent.GetComponent<PlayerController>();

			if(!_isPlayingTutorial && !_isEndTutorial && _isAutoPlaying)
			{
				_prevState = _player._state;
				_player._playingTutorial = true;
				_player.Tutorial(transform, _distance, _facingCheck);
			}
		}
	}

	protected virtual void OnTriggerStay2D(Collider2D collider)
	{
		if(_player != null && collider.transform.parent.gameObject.Equals(_player.gameObject))
		{
			if(!_isPlayingTutorial)
				FocusPlayer(collider.gameObject);

			// _checkBlinkCoroutine stops a second blink loop from starting on later stay frames.
			if(!_isPlayingTutorial && !_isStartTalking && !_isAutoPlaying && !_checkBlinkCoroutine)
			{
				_blink = StartCoroutine(BlinkButton());
			}

			if(!_isAutoPlaying && _player._isOKDown && !_isPlayingTutorial)
			{
				// OK starts the talk when it has never finished, or when it is repeatable and not
				// still ending. The distance is signed and is positive when the NPC is to the
				// player's right.
				if(!_isEndTutorial || (_isRepeat && !_isStartTalking))
				{
					if(_blink != null)
					{
						StopCoroutine(_blink);
					}
					_checkBlinkCoroutine = false;
					_blinkObject.SetActive(false);
					float distance = this.transform.position.x - _player.transform.position.x;
					_prevState = _player._state;
					_player.Tutorial(transform, distance, false);
				}
			}
		}
	}

	protected virtual void OnTriggerExit2D(Collider2D collider)
	{
		if(_player != null && collider.transform.parent.gameObject.Equals(_player.gameObject))
		{
			// Leaving during a talk keeps _player, so EndTalking can still restore the player's
			// state.
			if(!_isPlayingTutorial && !_isStartTalking)
			{
				if(_blink != null)
				{
					StopCoroutine(_blink);
				}
				_checkBlinkCoroutine = false;
				_blinkObject.SetActive(false);
				_player = null;
			}
		}
	}

	protected virtual void FocusPlayer(GameObject player)
	{
		// Equal x positions give -1, so the NPC turns left. The blink object's x scale is set for
		// each facing: -1 for right, 1 for left.
		float dir = (player.transform.position.x > transform.position.x) ? 1 : -1;
		
		if(dir > 0 && _facingLeft)
		{
			Flip();
			_blinkObject.transform.localScale = new Vector3(-1, 1, 1);
			_facingLeft = false;
		}
		else if(dir < 0 && !_facingLeft)
		{
			Flip();
			_blinkObject.transform.localScale = new Vector3(1, 1, 1);
			_facingLeft = true;
		}
	}

	protected virtual IEnumerator Talking()
	{
		while(true)
		{
			// Manual lines advance on any key press and show the press hint. Auto lines hide the
			// hint and advance after _time seconds. With _text.Length 3, the third advance makes
			// _index 3 and starts EndTalking.
			_gm.ChangeTutorialImage(_localization.GetLocalizationText(_index), true, _speakerState[_index]);

			if(_auto[_index])
				_pressButtonInTutorial.SetActive(false);
			else
				_pressButtonInTutorial.SetActive(true);

			if(Input.anyKeyDown && _isPlayingTutorial && !_auto[_index])
			{
				_index++;
				yield return null;
			}
			else if(_auto[_index] && _isPlayingTutorial)
			{
				_index++;
				yield return new WaitForSeconds(_time);
			}
			else
			{
				yield return null;
			}

			if(_index == _text.Length)
			{
				StartCoroutine("EndTalking");
				yield break;
			}
		}
	}

	/// <summary>
	/// Hides the UI canvas, then picks a greeting by how the player started: PlayGreeting for Idle,
	/// or PlayGreetingAudio on child 2's Toy for ToolPos. Corny greets only when Idle.
	/// </summary>
	public virtual IEnumerator StartTalking()
	{
		_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", true);
		if(_greeting)
			_anim.SetBool("Start", true);
		if(_greeting && _player != null)
		{
			if(_prevState == PlayerController.State.Idle)
				StartCoroutine(_player._player.PlayGreeting());
			else if(_prevState == PlayerController.State.ToolPos)
				 _player.transform.GetChild(2).GetComponent<Toy>().PlayGreetingAudio();
		}

		if(_greeting && _corny != null && (_corny._state== CornyController.State.Idle))
		{
			StartCoroutine(_corny.transform.GetChild(0).GetComponent<Corny>().PlayGreeting());
		}
		_player._playingTutorial = false;
		_isPlayingTutorial = true;
		_isStartTalking = true;
		
		// An auto-play NPC that started facing right and was turned left is flipped back before
		// speaking.
		if(!_initFacing && _initFacing != _facingLeft && _isAutoPlaying)
		{
			Flip();
			_facingLeft = false;
		}
		PlayStartTalkingEffectSound();
		// Waits 80% of the current animator clip before the notice sound; a 1 s clip gives 0.8 s.
		// The sound chosen is Ghost first, then Toy, then the greeting.
		yield return new WaitForSeconds(_anim.GetCurrentAnimatorClipInfo(0)[0].clip.length * 0.80f);

		if(_state.Equals(State.Ghost))
		{
			PlayNoticeGhostAudio();
		}
		else if(_state.Equals(State.Toy))
		{
			PlayNewToyAudio();
		}
		else if(_greeting)
		{
			PlayGreetingAudio();
		}
		_anim.SetBool("Start", false);
		_anim.SetBool("End", false);
		_isTalking = true;
		StartCoroutine(Talking());
		yield break;
	}

	protected virtual IEnumerator EndTalking()
	{
		RotateObject();
		if(_pressButtonInTutorial.activeSelf)
			_pressButtonInTutorial.SetActive(false);
		_isTalking = false;
		_isEndTutorial = true;
		_isPlayingTutorial = false;

		// _isStartTalking stays true through both waits, 1.2 s plus the clip length / 1.8 (0.9 s
		// for a 1.62 s clip). This blocks the OK restart and the exit reset until the goodbye
		// finishes.
		yield return new WaitForSeconds(1.2f);
		PlayGoodByeAudio();
		yield return new WaitForSeconds(_anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / 1.8f);
		_isStartTalking = false;

		if(_player != null)
		{
			_gm.ChangeTutorialImage(null, false);

			// Only a player in Wait gets _prevState back; the other branches assign the state the
			// player already has.
			if(_player._state == PlayerController.State.Wait)
				_player._state = _prevState;
			else if(_player._state == PlayerController.State.Idle)
				_player._state = PlayerController.State.Idle;
			else if(_player._state == PlayerController.State.GroundPos)
                _player._state = PlayerController.State.GroundPos;
            else if (_player._state == PlayerController.State.ToolPos)
                _player._state = PlayerController.State.ToolPos;

            if (_prevState == PlayerController.State.Wait)
                _player._state = PlayerController.State.Idle;

            // A repeatable NPC keeps _player, so OK can restart without re-entering the trigger.
            if(!_isRepeat)
				_player = null;
		}
		_index = 0;

		_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", false);

		if(_playDailyRecord)
			PlayDailyRecord();
		yield break;
	}

	protected void PlayGreetingAudio()
	{
		_audioSource.clip = _greetingAudio;
		_audioSource.Play();
	}

	protected void PlayGoodByeAudio()
	{
		_audioSource.clip = _goodbyeAudio;
		_audioSource.Play();
	}

	protected void PlayNewToyAudio()
	{
		_audioSource.clip = _newToyAudio;
		_audioSource.Play();
	}

	protected void PlayNoticeGhostAudio()
	{
		_audioSource.clip = _noticeGhostAudio;
		_audioSource.Play();
	}

	protected IEnumerator PlayAnimation(GameObject bubbleSpeech)
	{
		_isAnimation = true;
		// The sign of the x scale follows facing. The bubble pops from 0.9 through 1.1 and 0.95 to
		// 1 over 0.5 s, then its first child flashes every 0.1 s until the coroutine is stopped.
		if(!_facingLeft)
		{
			bubbleSpeech.transform.localScale = new Vector3(-0.9f, 0.9f, 1f);
			LeanTween.scale(bubbleSpeech, new Vector3(-1.1f, 1.1f, 1f), 0.1f).setDelay(0.1f);
			LeanTween.scale(bubbleSpeech, new Vector3(-0.95f, 0.95f, 1f), 0.1f).setDelay(0.2f);
			LeanTween.scale(bubbleSpeech, new Vector3(-1.05f, 1.105f, 1f), 0.1f).setDelay(0.3f);
			LeanTween.scale(bubbleSpeech, new Vector3(-1f, 1f, 1f), 0.1f).setDelay(0.4f);
		}
		else
		{
			bubbleSpeech.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			LeanTween.scale(bubbleSpeech, new Vector3(1.1f, 1.1f, 1f), 0.1f).setDelay(0.1f);
			LeanTween.scale(bubbleSpeech, new Vector3(0.95f, 0.95f, 1f), 0.1f).setDelay(0.2f);
			LeanTween.scale(bubbleSpeech, new Vector3(1.05f, 1.105f, 1f), 0.1f).setDelay(0.3f);
			LeanTween.scale(bubbleSpeech, new Vector3(1f, 1f, 1f), 0.1f).setDelay(0.4f);
		}
		
		yield return new WaitForSeconds(0.5f);

		while(true)
		{
			bubbleSpeech.transform.GetChild(0).gameObject.SetActive(true);
			yield return new WaitForSeconds(0.1f);
			bubbleSpeech.transform.GetChild(0).gameObject.SetActive(false);
			yield return new WaitForSeconds(0.1f);
		}
	}

	protected void PlayStartTalkingEffectSound()
	{
		_audioSource.clip = _startTalkingEffectSound;
		_audioSource.Play();
	}

	/// <summary>
	/// Toggles the cue every 0.4 s until StopCoroutine. Whoever stops it also clears
	/// _checkBlinkCoroutine and hides the cue.
	/// </summary>
	protected IEnumerator BlinkButton()
	{
		_checkBlinkCoroutine = true;

		while(true)
		{
			_blinkObject.SetActive(true);
			yield return new WaitForSeconds(0.4f);
			_blinkObject.SetActive(false);
			yield return new WaitForSeconds(0.4f);
		}
	}

	/// <summary>
	/// The default never completes, so base dialogue never waits on a quest line.
	/// </summary>
	protected virtual bool Quest()
	{
		return false;
	}

	protected void RotateObject()
	{
		if(_rotateObject != null)
		{
			// Turns the object 180 degrees about Y, once per finished talk.
			_rotateObject.Rotate(Vector3.up * 180f);
		}
	}

	protected void PlayDailyRecord()
	{
		_gm.OnDailyRecord(_titleAdventureDiary, _subjectAdventureDiary);
		for(int i = 0; i < _nameAdventureDiary.Length; i++)
		{
			PlayerPrefs.SetInt(_nameAdventureDiary[i], 1);
		}
	}
}
