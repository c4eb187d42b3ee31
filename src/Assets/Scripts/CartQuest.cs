/*
 * An NPC whose dialogue stops at a quest line until the player completes a cart task. The first
 * step is carrying the rabbit in the cart. The next is reaching a boost point and pressing the
 * function button. The last, outside stage 5, is travelling further right. Talking polls Quest
 * each frame while _index equals _indexOfQuest. Each step that moves _indexOfQuest forward makes
 * the next line a quest line as well. The steps are kept in _questState, and _isStage5 picks which
 * rule set applies.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class CartQuest : NPC 
{
	protected enum QuestState { CarryRabbit, StartBoost, EndBoost}
	protected QuestState _questState;
	public bool _isStage5;
	public Cart _cart;
	public Rabbit _rabbit;
	public GameObject _arrow;

	protected GameObject _functionHighlight;

	/// <summary>
	/// With the default of 200, which is usually past the end of _text, no line waits on Quest.
	/// </summary>
	public int _indexOfQuest = 200;
	protected bool _nextQuest;

	protected override void OnEnable() 
	{
		base.OnEnable();
		_nextQuest = false;

		// The function button's highlight is found by path under VirtualPadWindow each time the
		// NPC is enabled.
		_functionHighlight = GameObject.Find("VirtualPadWindow").transform.FindChild("Function Button").FindChild("Highlight").gameObject;
	}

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
					_index++;
					
					if(_index == _text.Length)
					{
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
		// Outside stage 5, the rabbit step finishes once the cart's layer is Default. While it is
		// not Default, the cart is forced into Possession, and the arrow, UI and player state come
		// back until the rabbit is parented to the cart.
		if(!_isStage5 && _questState == QuestState.CarryRabbit)
		{
			_gm.ChangeTutorialImage(null, false);
			if(_cart.gameObject.layer.Equals(LayerMask.NameToLayer("Default")))
			{
				// The saved state is set to ToolPos, so EndTalking can restore a player who is in
				// Wait to ToolPos.
				_prevState = PlayerController.State.ToolPos;
				_indexOfQuest++;
				_questState = QuestState.StartBoost;
				return true;
			}
			else
			{
				_cart._state = Toy.State.Possession;
				if(_rabbit._transform.parent.gameObject.Equals(_cart.gameObject))
				{
					_cart._state = Toy.State.Normal;
					_arrow.SetActive(false);
				}
				else
				{
					if(!_arrow.activeSelf)
					{
						_player._state = _prevState;
						_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", false);
						_arrow.SetActive(true);
					}
				}

				return false;
			}
		}
		else if(!_isStage5 && _questState == QuestState.StartBoost)
		{
			_gm.ChangeTutorialImage(null, false);

			// The boost step triggers once the player is more than 16 units right of this NPC. It
			// then freezes time and shows the highlight until the function button reports a click.
			if(_player.transform.position.x - transform.position.x > 16)
			{
				_functionHighlight.SetActive(true);
				Time.timeScale = 0;
				if(_player._functionButton.GetIsClick())
				{
					Time.timeScale = 1;
					_indexOfQuest++;
					_functionHighlight.SetActive(false);
					_questState = QuestState.EndBoost;
					return true;
				}
				return false;
			}
			return false;
		}
		else if(!_isStage5 && _questState == QuestState.EndBoost)
		{
			_gm.ChangeTutorialImage(null, false);

			// EndBoost does not move _indexOfQuest forward; it only lets the dialogue continue
			// once the player is more than 70 units to the right, and it hides the UI canvas.
			if(_player.transform.position.x - transform.position.x > 70)
			{
				_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", true);
				return true;
			}
			return false;
		}

		// Stage 5 has only the CarryRabbit and StartBoost rules; any other state returns false.
		if(_isStage5)
		{
			if(_questState == QuestState.CarryRabbit)
			{
				if(_cart._state == Toy.State.Possession)
				{
					// Stage 5 finishes the rabbit step only while the cart is possessed, its layer
					// is Default and the player is in ToolPos.
					if(_cart.gameObject.layer.Equals(LayerMask.NameToLayer("Default"))
					   && _player._state == PlayerController.State.ToolPos)
					{
						_arrow.SetActive(false);
						_indexOfQuest++;
						_questState = QuestState.StartBoost;
						_gm.ChangeTutorialImage(null, false);
						return true;
					}
				}
				
				if(!_arrow.activeSelf)
				{
					_player._state = _prevState;
					_gm.transform.FindChild("UI").FindChild("UI Canvas").GetComponent<Animator>().SetBool("Hide", false);
					_arrow.SetActive(true);
				}

				_gm.ChangeTutorialImage(null, false);
				return false;
			}
			else if(_questState == QuestState.StartBoost)
			{
				_gm.ChangeTutorialImage(null, false);
				
				if(_player.transform.position.x - transform.position.x > 16)
				{
					_functionHighlight.SetActive(true);
					Time.timeScale = 0;
					if(_player._functionButton.GetIsClick())
					{
						Time.timeScale = 1;
						_indexOfQuest++;
						_functionHighlight.SetActive(false);
						_questState = QuestState.EndBoost;
						return true;
					}
					return false;
				}
				return false;
			}
		}
		return false;
	}
}
