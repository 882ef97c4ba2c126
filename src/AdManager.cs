/*
 * Shows Unity Ads video ads and rewards a fully watched one with 100 lives. OnEnable starts
 * RefreshAdvInit, which every ten seconds calls Advertisement.Initialize while the SDK reports
 * itself uninitialized. ShowAd shows the ad when it is ready, with AdCallbackhandler as the result
 * callback and WaitForAd holding Time.timeScale at zero until the ad closes. If no ad is ready, it
 * logs an analytics event and reveals AdvFailed. On Finished the callback saves the new GV.Lives,
 * hides the wait and failure panels and toggles statistics off and on, so the OnEnable of its
 * components runs again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public class AdManager : MonoBehaviour
{
    public GameObject statistics;

    public GameObject AdvFailed;
    public GameObject PleaseWait;

    [SerializeField]
    private string gameID = "YOUR_GAME_ID";

    void OnEnable()
    {
        StartCoroutine(RefreshAdvInit());
    }

    public void ShowAd(string zone = "")
    {
        // The empty default is turned into null, which Unity Ads takes as the default placement.
        if (string.Equals(zone, ""))
        {
            zone = null;
        }

        ShowOptions options = new ShowOptions();
        options.resultCallback = AdCallbackhandler;

        if (Advertisement.isReady(zone))
        {
            Advertisement.Show(zone, options);
            StartCoroutine(WaitForAd());
        }
        else
        {
            string eventName = "5_AdFailed";
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("NoAd", 1);
            Analytics.CustomEvent(eventName, eventData);

            AdvFailed.SetActive(true);
        }
    }

    void AdCallbackhandler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                GV.Lives = GV.Lives + 100;
                PlayerPrefs.SetInt("Lives", GV.Lives);
                PlayerPrefs.Save();

                string eventName = "4_AdFinished";
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData.Add("Ads", 1);
                Analytics.CustomEvent(eventName, eventData);

                PleaseWait.SetActive(false);
                AdvFailed.SetActive(false);
                statistics.SetActive(false);
                statistics.SetActive(true);

                break;
            case ShowResult.Failed:
                {
                    AdvFailed.SetActive(true);
                }
                break;
            // Skipped is handled like Failed, so no lives are granted.
            case ShowResult.Skipped:
                {
                    AdvFailed.SetActive(true);
                }
                break;
        }
    }

    IEnumerator WaitForAd()
    {
        float currentTimeScale = Time.timeScale;
        Time.timeScale = 0.0f;

        // The loop starts a frame after Show, and yield null keeps resuming at timeScale zero
        // because it does not wait on scaled time.
        yield return null;

        while (Advertisement.isShowing)
            yield return null;

        Time.timeScale = currentTimeScale;
    }

    IEnumerator RefreshAdvInit()
    {
        while (true)
        {
            if (!Advertisement.isInitialized)
            {
                Advertisement.Initialize(gameID, true);
            }

            yield return new WaitForSeconds(10f);
        }
    }
}
