/*
 * Acts as a blocker that responds to physical collisions instead of triggers. When the player
 * touches it in ToolPos with a Rabbit on its third child, the blocker disables itself. Otherwise
 * it starts the dialogue, which hides the UI canvas until EndTalking shows it again and resets the
 * line index.
 */
using System.Collections;
using UnityEngine;

public class StopRabbit : NPC {
    /// <summary>
    /// The trigger callbacks are empty so that only collisions start the dialogue.
    /// </summary>
    protected override void OnTriggerEnter2D(Collider2D collider) {}

    protected override void OnTriggerStay2D(Collider2D collider) {}

    protected override void OnTriggerExit2D(Collider2D collider) {}

    protected void OnCollisionEnter2D(Collision2D collision) {
        if(collision.gameObject.name.Equals("Player")) {
            _player = collision.gameObject.GetComponent<PlayerController>();
            // Expects the player to have at least three children and checks the third one for a
            // Rabbit component.
            if(_player._state.Equals(PlayerController.State.ToolPos) && _player.transform.GetChild(2).GetComponent<Rabbit>() != null) {
                gameObject.SetActive(false);
            } else if(!_isPlayingTutorial) {
                StartCoroutine(StartTalking());
            }
        }
    }

    public override IEnumerator StartTalking() {
		_gm.transform.FindChild("UI").FindChild("UI Canvas").gameObject.GetComponent<Animator>().SetBool("Hide", true);
		_isPlayingTutorial = true;
		_isStartTalking = true;
        _pressButtonInTutorial.SetActive(true);
        StartCoroutine(Talking());
        yield break;
    }

    protected override IEnumerator EndTalking() {
        _pressButtonInTutorial.SetActive(false);
        _isEndTutorial = true;
        // The flags stay set for 1.5 seconds, so collisions during that time do not start the
        // dialogue again.
        yield return new WaitForSeconds(1.5f);
        _isPlayingTutorial = false;
        _isStartTalking = false;

        if(_player != null) {
            _gm.ChangeTutorialImage(null, false, Speaker.Jack);
            _player = null;
        }

        // The index is reset so the next collision replays the dialogue from its first line.
        _index = 0;
		_gm.transform.FindChild("UI").FindChild("UI Canvas").gameObject.GetComponent<Animator>().SetBool("Hide", false);

		yield break;
    }
}
