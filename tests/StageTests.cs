using StandIn;
using UnityEngine;
using Xunit;

// J8 Stage start and J9 Jack runs and jumps, from the stage's start.
public class StageTests
{
    [Fact]
    public void TheStageStartsWithJackAndCornyAtLocatePlayer()
    {
        Host.Reset();
        PlayerPrefs.SetFloat("SliderMusic", 0.4f);
        PlayerPrefs.SetFloat("SliderEffectSound", 0.7f);
        AdsManager.Instance.ShowBannerAds();        // the stage select shows it while the stage loads
        var s = StageScene.Load("Ep1_stage1", st =>
        {
            st.Locate.position = new Vector3(5, 0, 0);
            st.Locate.localEulerAngles = new Vector3(0, 180, 0);
        });
        Host.Step();

        Assert.Equal(5f, s.Controller.transform.position.x, 3);
        Assert.Equal(0f, s.Controller.transform.position.y, 2);
        Assert.Equal(5f, s.Pet.transform.position.x, 3);
        Assert.False(s.Jack._facingLeft);
        Assert.False(s.Corny._facingLeft);
        Assert.Equal(180f, s.Jack.transform.eulerAngles.y, 3);
        Assert.False(s.Locate.gameObject.activeSelf);
        Assert.Equal(s.Controller.transform.position + new Vector3(0, 2.5f, -12), s.Camera.transform.position);

        Assert.Equal(0.4f, s.Bgm.volume);
        Assert.Equal(0.4f, s.GM._sliderMusic.value);
        Assert.Equal(0.7f, s.GM._sliderEffectSound.value);
        Assert.Equal(0.7f, s.Jack._audioSource.volume);
        var wave = s.Controller.transform.Find("Effects/Toynize Effect");
        Assert.Equal(0.7f, wave.GetComponent<AudioSource>().volume);
        Assert.False(wave.gameObject.activeSelf);

        Assert.Equal("Ep1_stage1 BGM", s.Bgm.clip.name);
        Assert.True(s.Bgm.isPlaying);
        Assert.False(Host.BannerShown);
        Assert.True(s.Controller.transform.parent.GetComponent<Transform>().Find("Toynize Trigger").gameObject.activeSelf);
    }
}
