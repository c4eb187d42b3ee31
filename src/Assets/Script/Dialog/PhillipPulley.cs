/*
 * Runs a tutorial dialogue that advances by key press or timer and, at _indexOfQuest, checks every
 * frame whether the pulley reports it is attached, ending the dialogue once it is. While waiting,
 * Quest keeps an arrow visible and clears the tutorial image so the player can act.
 */
using System.Collections;
using UnityEngine;

public class PhillipPulley : NPC {
    public Pulley _pulley;
    public GameObject _arrow;
    public int _indexOfQuest;

    protected override IEnumerator Talking() {
        while(true) {
            _gm.ChangeTutorialImage(_localization.GetLocalizationText(_index), true, _speakerState[_index]);

            if(_auto[_index]) {
                _pressButtonInTutorial.SetActive(false);
            } else {
                _pressButtonInTutorial.SetActive(true);
            }

            if(Input.anyKeyDown && _isPlayingTutorial && !_auto[_index] && _index != _indexOfQuest) {
                _index++;
                yield return null;
            } else if(_auto[_index] && _isPlayingTutorial && _index != _indexOfQuest) {
                _index++;
                yield return new WaitForSeconds(_time);
            } else {

                // Success moves past the quest line and ends at once, so this loop shows no lines
                // after it.
                if (_index == _indexOfQuest && Quest()) {
                    _index++;
                    _gm.ChangeTutorialImage(null, false, Speaker.Jack);
                    StartCoroutine("EndTalking");
                    yield break;
                }

                yield return null;
            }
        }
    }

    protected override bool Quest() {
        // Success hides only the arrow; the UI canvas stays as the last pending call left it.
        if(_pulley.IsAttahced()) {
            _arrow.SetActive(false);
            
            return true;
        }

        // The arrow also serves as a flag: it is off only before the first pending check or after
        // success, so restoring the state and showing the UI happen once per wait.
        if(!_arrow.activeSelf) {
            _player._state = _prevState;
			_gm.transform.FindChild("UI").FindChild("UI Canvas").gameObject.GetComponent<Animator>().SetBool("Hide", false);
			_arrow.SetActive(true);
        }

		_gm.ChangeTutorialImage(null, false, Speaker.Jack);

        return false;
    }
}
