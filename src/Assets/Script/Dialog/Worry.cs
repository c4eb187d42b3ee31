/*
 * In scene "Ep1_stage5", hides _care when the NPC is enabled and shows it again when the dialogue
 * ends; in other scenes it only uses the base NPC behaviour.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Worry : NPC {
    public GameObject _care;

    protected override void OnEnable() {
        if(SceneManager.GetActiveScene().name.Equals("Ep1_stage5")) {
            _care.SetActive(false);
        }
        base.OnEnable();
    }

    protected override IEnumerator EndTalking() {
        if(SceneManager.GetActiveScene().name.Equals("Ep1_stage5")) {
            _care.SetActive(true);
        }
        
        // This is not an iterator, so _care is shown as soon as EndTalking is called, before the
        // base coroutine starts.
        return base.EndTalking();
    }
}
