/*
 * Runs a tutorial dialogue that, at _indexOfQuest, counts separate presses on a sticky object and
 * ends after three. OnEnable resets the counter and sets the flag for a one-time state restore.
 * Quest then watches for pressure starting each frame. It moves the virtual-pad highlight to the
 * jump button while the sticky is pressed and to the function button while it is released.
 */
using System.Collections;
using UnityEngine;

public class PhillipSticky : NPC {
    public Sticky _sticky;
    public int _indexOfQuest;
    protected int _count;
    /// <summary>
    /// Set whenever the sticky is not under pressure, so a press is counted only after a release;
    /// with its default of false, pressure already present when the quest starts is not counted.
    /// </summary>
    protected bool _wasReleased;
    protected bool _backPrevState;
    protected GameObject _functionHighlight;
    protected GameObject _jumpHighlight;

    protected override void OnEnable() {
        base.OnEnable();

        _count = 0;
        _backPrevState = true;
        _functionHighlight = GameObject.Find("VirtualPadWindow").transform.FindChild("Function Button").FindChild("Highlight").gameObject;
        _jumpHighlight = GameObject.Find("VirtualPadWindow").transform.FindChild("Jump Button").FindChild("Highlight").gameObject;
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
            } else {

                if (_index == _indexOfQuest && Quest()) {
                    _index++;
                    // No tutorial-image call is needed here because Quest already cleared it on
                    // success.
                    StartCoroutine("EndTalking");
                    yield break;
                }

                yield return null;
            }
        }
    }
    protected override bool Quest() {
        // Counting happens later in Quest, so success is reported on the call after the third
        // press. For example: released, pressed (1), released, pressed (2), released, pressed (3),
        // then the next call returns true.
        if(_count == 3) {
            _functionHighlight.SetActive(false);
            _jumpHighlight.SetActive(false);

            _gm.ChangeTutorialImage(null, false, Speaker.Jack);

            return true;
        }

        // The player's earlier state is restored only on the first pending call after each enable.
        if(_backPrevState) {
            _backPrevState = false;
            _player._state = _prevState;
        }

        // While the sticky is pressed, the jump button is highlighted; once it is released, the
        // function button is highlighted instead.
        if(_sticky._isPressure) {
            if(_wasReleased) {
                _count++;
                _wasReleased = false;
            }
            _functionHighlight.SetActive(false);
            _jumpHighlight.SetActive(true);
        } else {
            _wasReleased = true;
            _functionHighlight.SetActive(true);
            _jumpHighlight.SetActive(false);
        }

		_gm.transform.FindChild("UI").FindChild("UI Canvas").gameObject.GetComponent<Animator>().SetBool("Hide", false);
		_gm.ChangeTutorialImage(null, false, Speaker.Jack);

        return false;
    }
}
