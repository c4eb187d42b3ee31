using UnityEngine.Advertisements;

/// <summary>
/// 광고 관리: 스테이지를 불러오는 동안 배너 광고를 보여주고, 스테이지가 시작되면 숨김
/// (씬에 없으므로 처음 부를 때 스스로 하나를 만듦)
/// </summary>
public class AdsManager
{
    static AdsManager _instance;

    public static AdsManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new AdsManager();
            return _instance;
        }
    }

    public void ShowBannerAds()
    {
        Advertisement.Banner.Show();
    }

    public void OffBannerAds()
    {
        Advertisement.Banner.Hide();
    }
}
