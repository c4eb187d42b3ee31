/*
 * An NPC whose dialogue can hold at _indexOfQuest until the player stands at the arrow. While it
 * waits, it returns player control and the UI and keeps the arrow shown. PlayNextStageAudio is a
 * public hook that plays a separate clip on the shared audio source.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Phillip : NPC 
{
	public AudioClip _nextStageAudio;
	public GameObject _arrow;

	/// <summary>
	/// At the default of 200, usually past the dialogue's end, no line waits on Quest.
	/// </summary>
	public int _indexOfQuest = 200;

	protected override IEnumerator Talking()
	{
		while(true)
		{
			_gm.ChangeTutorialImage(_localization.GetLocalizationText(_index), true, _speakerState[_index]);

			if(_auto[_index])
				_pressButtonInTutorial.SetActive(false);
			else
				_pressButtonInTutorial.SetActive(true);

			if(Input.anyKeyDown && _isPlayingTutorial && !_auto[_index] && _index != _indexOfQuest)
			{
				_index++;
				yield return null;
			}
			else if(_auto[_index] && _isPlayingTutorial && _index != _indexOfQuest)
			{
				_index++;
				yield return new WaitForSeconds(_time);
			}
			else
			{
				if(_index == _indexOfQuest && Quest())
				{
					// If the quest line is the last line, the tutorial image is cleared before
					// EndTalking. Otherwise the next line shows on the following frame.
					_index++;
					
					if(_index == _text.Length)
					{
						_gm.ChangeTutorialImage(null, false);
						StartCoroutine("EndTalking");
						yield break;
					}
				}

				yield return null;
			}

			if(_index == _text.Length)
			{
				StartCoroutine("EndTalking");
				yield break;
			}
		}
	}

	protected override bool Quest()
	{
		float playerXPosition = _player.transform.position.x;
		float arrowXPosition = _arrow.transform.position.x;

		// Only x distance counts, with 0.2 units of tolerance: player at 5.1 and arrow at 5.0
		// passes.
		if(Mathf.Abs(playerXPosition - arrowXPosition) <= 0.2f)
		{
			_arrow.SetActive(false);
			return true;
		}
		else
		{
			if(!_arrow.activeSelf)
			{
				_player._state = _prevState;
				_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", false);
				_arrow.SetActive(true);
			}

			_gm.ChangeTutorialImage(null, false);
			return false;
		}
	}

	public void PlayNextStageAudio()
	{
		_audioSource.clip = _nextStageAudio;
		_audioSource.Play();
	}
}
