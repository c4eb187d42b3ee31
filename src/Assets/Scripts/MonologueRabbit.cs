/*
 * An NPC that starts its talk as soon as the player enters the trigger, with no button press,
 * walk-in, greeting or sound. It plays only once: EndTalking leaves _isEndTutorial true. The stay
 * and exit handlers are empty, so the base blink cue and exit reset never run, and _player is
 * cleared only by EndTalking.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class MonologueRabbit : NPC 
{
	protected override void OnTriggerEnter2D(Collider2D collider)
	{
		if(collider.transform.parent.GetComponent<PlayerController>() != null && _player == null)
		{
			_player = collider.transform.parent.GetComponent<PlayerController>();

			if(!_isPlayingTutorial && !_isEndTutorial)
			{
				StartCoroutine(StartTalking());
			}
		}
	}
	
	protected override void OnTriggerExit2D(Collider2D collider)
	{
		
	}
	
	protected override void OnTriggerStay2D(Collider2D collider)
	{
		
	}

	public override IEnumerator StartTalking()
	{
		// The UI canvas is hidden for the length of the talk and shown again at the end of
		// EndTalking.
		_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", true);

		_isPlayingTutorial = true;
		_isStartTalking = true;
		_pressButtonInTutorial.SetActive(true);
		StartCoroutine(Talking());
		yield break;
	}

	protected override IEnumerator EndTalking()
	{
		_pressButtonInTutorial.SetActive(false);
		_isEndTutorial = true;
		_isPlayingTutorial = false;

		yield return new WaitForSeconds(1.5f);
		_isStartTalking = false;

		// No player state is restored here, unlike the base EndTalking.
		if(_player != null)
		{
			_gm.ChangeTutorialImage(null, false);
			_player = null;
		}
		_index = 0;
		_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", false);
		yield break;
	}
}
