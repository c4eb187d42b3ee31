/*
 * Runs a tutorial dialogue that advances lines by key press or timer and waits at _indexOfQuest
 * until the player possesses a platform toy while in GroundPos. A successful Quest only moves past
 * the quest line, so later lines keep playing. The dialogue ends through EndTalking once the index
 * reaches _text.Length. FixToy marks the toy fixed while the index sits at _indexOfFixingToy.
 * While the task is pending, Quest keeps the arrow and toynize-button highlight visible and
 * restores the player's earlier state.
 */
using System.Collections;
using UnityEngine;

public class PhillipJackPlatformToy : NPC {
    public PlatformToy _toy;
    public GameObject _arrow;
    public int _indexOfQuest;
    public int _indexOfFixingToy;
    protected GameObject _highlight;

	protected override void OnEnable() {
        base.OnEnable();

		_highlight = GameObject.Find("Toynize Button").transform.FindChild("Highlight").gameObject;
    }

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
            } else if (_index == _indexOfQuest && Quest()) {
                _index++;
                // When the quest line was the last one, the tutorial image is cleared before
                // ending; otherwise the loop moves on to the following line.
                if(_index == _text.Length) {
                    _gm.ChangeTutorialImage(null, false, Speaker.Jack);
                    StartCoroutine("EndTalking");
                    yield break;
                }
                yield return null;
            } else {
                yield return null;
            }
            // This check runs after every step, so SetFixedCheck(true) is called on each frame
            // that the index stays at _indexOfFixingToy, for example while waiting for a key
            // press.
            if(_index == _indexOfFixingToy) {
                FixToy();
            }
            
            // Stops once every line has been passed, before the next pass would read the per-line
            // arrays at this index.
            if(_index == _text.Length) {
                StartCoroutine("EndTalking");
                yield break;
            }
        }
    }
    
    protected void FixToy() {
        _toy.SetFixedCheck(true);
    }

    protected override bool Quest() {
        // Both conditions must hold in the same frame: the toy is possessed and the player is
        // grounded.
        if(_toy._state == PlatformToy.State.Possession && _player._state == PlayerController.State.GroundPos) {
            _arrow.SetActive(false);
			_highlight.SetActive(false);

            return true;
        }

        if(!_arrow.activeSelf) {
            _arrow.SetActive(true);
        }

		// The highlight works as a flag, so restoring the player's state and showing the UI canvas
		// happen once per pending stretch and not on every frame.
		if(!_highlight.activeSelf) {
            _player._state = _prevState;

			_gm.transform.FindChild("UI").FindChild("UI Canvas").gameObject.GetComponent<Animator>().SetBool("Hide", false);
			_highlight.SetActive(true);
		}
			
		_gm.ChangeTutorialImage(null, false, Speaker.Jack);

        return false;
    }
}
