/*
 * Handles the game over buttons. Both buttons reset time, undo any transformed state of the player
 * and pet, and park them inactive under their preload containers. Quit clears the checkpoint and
 * returns to stage select. Retry keeps the checkpoint, so GM's OnEnable respawns there, and
 * reloads the current stage through the same timed loading screen GM uses.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Text;
using System;

public class GameOverUIManager : MonoBehaviour
{
    public GameObject _loadingWindow;

    StringBuilder sb;
    

    public void OnQuitBtnClick()
    {
        Time.timeScale = 1f;

        // In the "Option" scene the transformed state is left as it is.
        if (!SceneManager.GetActiveScene().name.Equals("Option"))
        {
            if (!GameObject.Find("Player").transform.FindChild("Jack").gameObject.activeSelf)
                GameObject.Find("Player").GetComponent<PlayerController>().NonPos();
            if (!GameObject.Find("Pet").transform.FindChild("Corny").gameObject.activeSelf)
                GameObject.Find("Pet").GetComponent<CornyController>().Nontoynize();
        }

        // GameObject.Find only finds active objects, so these lookups must come before the objects
        // are deactivated below.
        GameObject _player = GameObject.Find("Player");
        GameObject _trigger = GameObject.Find("Toynize Trigger");
        GameObject _pet = GameObject.Find("Pet");
        _player.transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
        _trigger.transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
        _pet.transform.SetParent(GameObject.Find("PreLoadPet").transform);

        _player.SetActive(false);
        _trigger.SetActive(false);
        _pet.SetActive(false);

        GM._checkPointPosition = Vector3.zero;
        SceneManager.LoadScene("StageSelect");
    }

    public void OnRetryBtnClick()
    {
        Retry();
    }

    public void Retry()
    {
        Time.timeScale = 1f;
        PlayerController pc = GameObject.Find("Player").GetComponent<PlayerController>();
        CornyController cc = GameObject.Find("Pet").GetComponent<CornyController>();
        

        if (!pc.transform.FindChild("Jack").gameObject.activeSelf)
        {
            // The _isClickedFromOption flag is set only around each revert call, then cleared.
            pc._isClickedFromOption = true;
            pc.NonPos();
            pc._isClickedFromOption = false;
        }
        if (!cc.transform.FindChild("Corny").gameObject.activeSelf)
        {
            cc._isClickedFromOption = true;
            cc.Nontoynize();
            cc._isClickedFromOption = false;
        }

        GameObject _trigger = GameObject.Find("Toynize Trigger");
        pc.transform.SetParent(GameObject.Find("PreLoadPlayer").transform);
        cc.transform.SetParent(GameObject.Find("PreLoadPet").transform);
        _trigger.SetActive(false);
        pc.gameObject.SetActive(false);
        cc.gameObject.SetActive(false);

        Player _player = pc.transform.FindChild("Jack").GetComponent<Player>();
        // Leaves the player airborne and falling, so it drops onto the ground when re-enabled in
        // the reloaded stage.
        _player._isAirControl = true;
        _player._isFalling = true;
        _player._isGrounded = false;

        // Same name parsing as GM: a last digit of '0' means stage 10.
        char[] str = SceneManager.GetActiveScene().name.ToCharArray();
        int stage = str[str.Length - 1] - 48;
        if (stage == 0)
            stage = 10;
        int ep = str[2] - 48;
        StartCoroutine(Loading(ep, stage));
    }

    /// <summary>
    /// Holds the loaded scene for 2 s of scaled time; Retry sets timeScale to 1 first so the wait
    /// can finish.
    /// </summary>
    IEnumerator Loading(int episodeNumber, int stageNumber)
    {
        AdsManager.Instance.ShowBannerAds();
        _loadingWindow.SetActive(true);
        _loadingWindow.transform.FindChild("Stage Number").GetChild(stageNumber - 1).gameObject.SetActive(true);
        sb = new StringBuilder();
        sb.AppendFormat("Ep{0}_stage{1}", episodeNumber, stageNumber);

        AsyncOperation scene = SceneManager.LoadSceneAsync(sb.ToString(), LoadSceneMode.Single);
        scene.allowSceneActivation = false;

        yield return new WaitForSeconds(2f);
        scene.allowSceneActivation = true;
        yield return true;
    }
}
