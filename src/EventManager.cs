/*
 * Runs the game flow between the episode menu, a running episode and the result panels. It
 * subscribes to CheckTouches.OnLoose and OnStar and to Menu.goToMenu, and sends OnParticleSystem
 * commands and OnLooseLivesRefresh to its listeners. A run goes through GoToEpisode, which
 * activates one child of Games and sets the timer text, then StartTimer, which sets GV.GamesStarts
 * and starts ClockRun. It ends in EndTimer on a win or LooseTheGame on a loss or timeout, and both
 * call GoToInfo. Progress is kept in GV and PlayerPrefs, and each outcome is reported to Unity
 * Analytics and as Everyplay metadata.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Analytics;

public class EventManager : MonoBehaviour
{
    public delegate void EventAction(string e);
    public delegate void Action();
    public static event EventAction OnParticleSystem;
    public static event Action OnLooseLivesRefresh;

    //references to other Game Objects
    public GameObject Statistics;
    public GameObject Settings;

    /// <summary>
    /// The countdown label in the current episode's EndPoint button. SetTimeText assigns it and
    /// ClockRun and EndTimer read it, so GoToEpisode must run before StartTimer.
    /// </summary>
    Text TimerText;
    /// <summary>
    /// Stars taken in the current run. StartTimer and LooseTheGame reset it to zero, and
    /// InfoPanelsAnimation passes it to the StarsPanel animator.
    /// </summary>
    private int stars;
    /// <summary>
    /// Child sounds as the code uses them: 0 for wall and touch losses, 1 for timeout, 2 for a win
    /// and 3 for a star.
    /// </summary>
    private GameObject Sounds;

    void Awake()
    {
        Debug.Log("Awake manager");
        Everyplay.Initialize();
        Everyplay.SetLowMemoryDevice(true);
        Everyplay.SetDisableSingleCoreDevices(true);
        Everyplay.IsRecordingSupported();
    }

    void OnEnable()
    {
        CheckTouches.OnLoose += LooseTheGame;
        CheckTouches.OnStar += TakeTheStar;
        Menu.goToMenu += GoToMenu;
    }
    void OnDisable()
    {
        CheckTouches.OnLoose -= LooseTheGame;
        CheckTouches.OnStar -= TakeTheStar;
        Menu.goToMenu -= GoToMenu;
    }

    void Start()
    {
        // Found once here. TakeTheStar, EndTimer and LooseTheGame all read it.
        Sounds = GameObject.Find("Sounds").gameObject;
    }

    public void GoToEpisode(int episode)
    {
        GV.CurrentEpisode = episode;
        GV.ButtonsEnable = true;

        OnParticleSystem("_clear");

        GameObject AllEpisodes = GameObject.Find("Games").gameObject;
        for (int i = 0; i < AllEpisodes.transform.childCount; i++)
        {
            AllEpisodes.transform.GetChild(i).gameObject.SetActive(false);
        }
        // Episodes are numbered from 1, so episode n is child n-1 of Games. GV.Times, GV.Stars and
        // GV.DeathsPerEpisode are indexed the same way.
        GameObject.Find("Games").transform.GetChild(episode - 1).gameObject.SetActive(true);

        GameObject.Find("MenuCanvas").gameObject.GetComponent<Canvas>().enabled = false;

        InfoPanelsAnimation(false);

        SetTimeText(episode);
    }

    public void GoToMenu()
    {
        Camera cam = GameObject.Find("Camera").GetComponent<Camera>();
        cam.backgroundColor = new Color(0.72f, 0.72f, 0.72f, 0);

        GV.ButtonsEnable = false;

        GameObject.Find("MenuCanvas").gameObject.GetComponent<Canvas>().enabled = true;

        GameObject EpisodeButtons = GameObject.Find("GamesButtons").gameObject;

        Settings.SetActive(false);
        Statistics.SetActive(false);

        // Every episode button is first locked with its stars hidden. The loop below then unlocks
        // the first LastEpisodeCheck(GV.Episode) buttons, so no button keeps its state from an
        // earlier call.
        for (int i = 0; i < EpisodeButtons.transform.childCount; i++)
        {
            EpisodeButtons.transform.GetChild(i).gameObject.GetComponent<Button>().interactable = false;
            EpisodeButtons.transform.GetChild(i).FindChild("Lock").gameObject.GetComponent<Image>().enabled = true;

            for (int j = 0; j < 3; j++)
            {
                // Children 2, 3 and 4 of each button are its three star images.
                EpisodeButtons.transform.GetChild(i).gameObject.transform.GetChild(j + 2).GetComponent<Image>().enabled = false;
            }
        }

        for (int i = 0; i < LastEpisodeCheck(GV.Episode); i++)
        {
            EpisodeButtons.transform.GetChild(i).gameObject.GetComponent<Button>().interactable = true;
            EpisodeButtons.transform.GetChild(i).FindChild("Lock").gameObject.GetComponent<Image>().enabled = false;

            // Shows GV.Stars[i] of those images. For example, 2 stars enables children 2 and 3.
            for (int j = 0; j < GV.Stars[i]; j++)
            {
                EpisodeButtons.transform.GetChild(i).gameObject.transform.GetChild(j + 2).GetComponent<Image>().enabled = true;
            }
        }

        GameObject AllGames = GameObject.Find("Games").gameObject;
        for (int k = 0; k < AllGames.transform.childCount; k++)
        {
            AllGames.transform.GetChild(k).gameObject.SetActive(false);
        }
        LockScreens();
        InfoPanelsAnimation(false);
    }
    /// <summary>
    /// Values up to 45 pass through and larger ones drop by one. Winning episode 45 makes EndTimer
    /// raise GV.Episode to 46, which maps to 45 unlocked buttons; 30 stays 30.
    /// </summary>
    private int LastEpisodeCheck(int Episode)
    {
        int last = 0;
        if (Episode <= 45)
        {
            last = Episode;
        }
        else
        {
            last = Episode - 1;
        }
        return last;
    }

    public void GoToInfo()
    {
        GV.ButtonsEnable = false;


        // This runs after stars is final for the run. LooseTheGame has already zeroed it, so a
        // loss shows 0 stars.
        InfoPanelsAnimation(true);
        // && binds tighter than ||, so Next is hidden at 15 when GV.Unlock is 0, at 30 when it is
        // 1, and at 45 always. Otherwise Next is shown and can be clicked only when CurrentEpisode
        // is below GV.Episode, meaning the next episode is unlocked.
        if ( GV.CurrentEpisode == 15 && GV.Unlock == 0 ||   GV.CurrentEpisode == 30 && GV.Unlock == 1 ||   GV.CurrentEpisode == 45) 
        {
            GameObject.Find("NextButton").gameObject.GetComponent<Image>().enabled = false;
        }
        else
        {
            GameObject.Find("NextButton").gameObject.GetComponent<Image>().enabled = true;
            if (GV.CurrentEpisode < GV.Episode)
            {
                GameObject.Find("NextButton").gameObject.GetComponent<Button>().interactable = true;
            }
            else
            {
                GameObject.Find("NextButton").gameObject.GetComponent<Button>().interactable = false;
            }
        }

        GameObject.Find("MenuCanvas").gameObject.GetComponent<Canvas>().enabled = false;
    }


    public void GoToStatistics()
    {
        GV.ButtonsEnable = false;
        GameObject.Find("MenuCanvas").gameObject.GetComponent<Canvas>().enabled = false;

        Statistics.SetActive(true);

        string eventName = "Statistics";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Stats", 1);
        // Each opening of the statistics panel is counted as one analytics event.
        Analytics.CustomEvent(eventName, eventData);
    }

    public void GoToSettings()
    {
        GV.ButtonsEnable = false;
        GameObject.Find("MenuCanvas").gameObject.GetComponent<Canvas>().enabled = false;

        Settings.SetActive(true);

        string eventName = "Settings";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Settings", 1);
        Analytics.CustomEvent(eventName, eventData);
    }

    /// <summary>
    /// Shows or hides the info canvas and sets "In" on both panel animators. Hiding also resets
    /// StarsNumber to 0.
    /// </summary>
    private void InfoPanelsAnimation(bool enable)
    {
        GameObject.Find("InfoCanvas").gameObject.GetComponent<Canvas>().enabled = enable;
        GameObject.Find("ButtonsPanel").gameObject.GetComponent<Animator>().SetBool("In", enable);
        GameObject.Find("ResultInfoPanel").gameObject.GetComponent<Animator>().SetBool("In", enable);

        if (enable == true)
        {
            GameObject.Find("StarsPanel").gameObject.GetComponent<Animator>().SetInteger("StarsNumber", stars);
        }
        else
        {
            GameObject.Find("StarsPanel").gameObject.GetComponent<Animator>().SetInteger("StarsNumber", 0);
        }
    }

    public void GoToNext()
    {
        // No range check is made here, because GoToInfo makes Next clickable only when the next
        // episode is unlocked.
        GoToEpisode(GV.CurrentEpisode + 1);
        ClearClones();
        
    }

    public void Retray()
    {
        GoToEpisode(GV.CurrentEpisode);
        OnParticleSystem("_clear");
        // Destroys every object tagged clone that is left over from the previous attempt.
        ClearClones();
    }

    public void StartTimer()
    {
        // A run starts only when idle, with buttons enabled and deaths below lives. With GV.Deaths
        // 99 and GV.Lives 100 it starts; at 100 and 100 the player is sent to the menu and
        // statistics instead.
        if ((GV.GamesStarts == false) && (GV.ButtonsEnable == true) && (GV.Deaths < GV.Lives))
        {
            GV.GamesStarts = true;
            OnParticleSystem("_start");
            // ClockRun stops by itself once GV.GamesStarts turns false.
            StartCoroutine("ClockRun");
            stars = 0;
            StartRecording();
        }

        if ((GV.GamesStarts == false) && (GV.ButtonsEnable == true) && (GV.Deaths >= GV.Lives))
        {
            GoToMenu();
            GoToStatistics();
        }
    }

    public void TakeTheStar()
    {
        // Stars count only during play. The sound plays only when its AudioSource component is
        // enabled.
        if ((GV.GamesStarts == true) && (GV.ButtonsEnable == true))
        {
            stars++;
            if ((Sounds.transform.GetChild(3).GetComponent<AudioSource>().enabled) == true)
            {
                Sounds.transform.GetChild(3).GetComponent<AudioSource>().Play();
            }
        }
    }

    public void EndTimer()
    {
        if ((GV.GamesStarts == true) && (GV.ButtonsEnable == true))
        {
            OnParticleSystem("_end");

            if ((Sounds.transform.GetChild(2).GetComponent<AudioSource>().enabled) == true)
            {
                Sounds.transform.GetChild(2).GetComponent<AudioSource>().Play();
            }

            Transform images = GameObject.Find("InfoPanelImages").gameObject.transform;
            for (int i = 0; i < images.childCount; i++)
            {
                images.GetChild(i).gameObject.SetActive(false);
            }
            images.GetChild(0).gameObject.SetActive(true);

            GameObject.Find("ResultText").gameObject.GetComponent<Text>().text = "Congratulations!";
            GV.GamesStarts = false;

            // Winning the highest unlocked episode unlocks the next one. Replaying an earlier
            // episode leaves GV.Episode unchanged.
            if (GV.CurrentEpisode == GV.Episode)
            {
                GV.Episode++;
            }
            // Keeps the best star count for each episode. An equal count writes the same value
            // again.
            if (stars >= GV.Stars[GV.CurrentEpisode - 1])
            {
                GV.Stars[GV.CurrentEpisode - 1] = stars;
            }
            // GV.Unlock is 1 when total stars are at least StarsForLevel1 but below
            // StarsForLevel2, 2 when they are at least StarsForLevel2, and 0 otherwise. The tier-0
            // write is saved by the PlayerPrefs.Save below.
            if ( (SumArray(GV.Stars) >= GV.StarsForLevel1) && ( SumArray(GV.Stars) < GV.StarsForLevel2) ) 
            {
                GV.Unlock = 1;
                PlayerPrefs.SetInt("Unlock", GV.Unlock);
                PlayerPrefs.Save();
            }
            else 
            {
                if (SumArray(GV.Stars) >= GV.StarsForLevel2)
                {
                    GV.Unlock = 2;
                    PlayerPrefs.SetInt("Unlock", GV.Unlock);
                    PlayerPrefs.Save();
                }
                else
                {
                    GV.Unlock = 0;
                    PlayerPrefs.SetInt("Unlock", GV.Unlock);
                }
            }

            PlayerPrefs.SetInt("episode", GV.Episode);
            PlayerPrefsX.SetIntArray("Stars", GV.Stars);
            PlayerPrefs.Save();

            // Create  event
            string eventName = "1_Wins_Episode" + EpisNumb(GV.CurrentEpisode);
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Wins", 1);
            Analytics.CustomEvent(eventName, eventData);

            // Create  event
            eventName = "2_Deaths_Episode" + EpisNumb(GV.CurrentEpisode);
            eventData = new Dictionary<string, object>();
            // Reports the deaths counted on this episode since its last win.
            eventData.Add("Deaths", GV.DeathsPerEpisode[GV.CurrentEpisode - 1]);
            Analytics.CustomEvent(eventName, eventData);

            // Create  event
            eventName = "3_Stars_Episode" + EpisNumb(GV.CurrentEpisode);
            eventData = new Dictionary<string, object>();
            eventData.Add("Stars", stars);
            Analytics.CustomEvent(eventName, eventData);
            
            Everyplay.SetMetadata("Episode", GV.CurrentEpisode);
            Everyplay.SetMetadata("Stars", stars);
            // Elapsed time is the episode limit minus the time left in TimerText. A limit of 30
            // with "12.5" left gives "17.5". Parsing uses the invariant culture to match the
            // period that HoldOneDecimal writes.
            Everyplay.SetMetadata("Time", HoldOneDecimal(GV.Times[GV.CurrentEpisode - 1] - float.Parse(TimerText.text, CultureInfo.InvariantCulture)));

            // Reset after reporting, so the next Deaths event counts only attempts made after this
            // win.
            GV.DeathsPerEpisode[GV.CurrentEpisode - 1] = 0;

            GoToInfo();
        }
    }

    public void LooseTheGame(int LooseCase)
    {
        if (GV.GamesStarts == true)
        {
            // This guard makes repeated calls in one run do nothing, even though CheckTouches can
            // raise OnLoose on every physics step.
            GV.GamesStarts = false;
            GV.ButtonsEnable = false;

            OnParticleSystem("_end");

            stars = 0;
             
            Transform images = GameObject.Find("InfoPanelImages").gameObject.transform;
            for (int i = 0; i < images.childCount; i++)
            {
                images.GetChild(i).gameObject.SetActive(false);
            }
            // LooseCase 1 is a wall hit, 2 a timeout from ClockRun, 3 several touches and 4 no
            // touch. Case n activates image child n with its text and sound. Any other value
            // leaves all images hidden.
            switch (LooseCase)
            {
                case 1:
                    {
                        Debug.Log("Loose by hit");
                        images.GetChild(1).gameObject.SetActive(true);
                        GameObject.Find("ResultText").gameObject.GetComponent<Text>().text = "Wall Touch!";
                        Sounds.transform.GetChild(0).GetComponent<AudioSource>().Play();
                    }
                    break;
                case 2:
                    {
                        images.GetChild(2).gameObject.SetActive(true);
                        GameObject.Find("ResultText").gameObject.GetComponent<Text>().text = "Time Up!";
                        Sounds.transform.GetChild(1).GetComponent<AudioSource>().Play();
                    }
                    break;
                case 3: 
                    {
                        images.GetChild(3).gameObject.SetActive(true);
                        GameObject.Find("ResultText").gameObject.GetComponent<Text>().text = "Multitouch!";
                        Sounds.transform.GetChild(0).GetComponent<AudioSource>().Play();
                    }
                    break;
                case 4:
                    {
                        images.GetChild(4).gameObject.SetActive(true);
                        GameObject.Find("ResultText").gameObject.GetComponent<Text>().text = "No Touch!";
                        Sounds.transform.GetChild(0).GetComponent<AudioSource>().Play();
                    }
                    break;
            }

            // Recording goes on for 0.5 s after the loss before it stops.
            StopRecording(0.5f);

            GV.Deaths++;
            Debug.Log("Up deaths by 1, loose case: " + LooseCase);
            // Both the total deaths and the deaths on this episode are saved at once, so they
            // survive a restart.
            GV.DeathsPerEpisode[GV.CurrentEpisode - 1] = GV.DeathsPerEpisode[GV.CurrentEpisode - 1] + 1;
            PlayerPrefs.SetInt("Deaths", GV.Deaths);
            PlayerPrefsX.SetIntArray("DeathsPerEpisode", GV.DeathsPerEpisode);
            PlayerPrefs.Save();
            Everyplay.SetMetadata("Episode", GV.CurrentEpisode);

            GoToInfo();

            GameObject.Find("StartButton").GetComponent<StartButton>().SetFingerInStartPoint();
            // Listeners are told after the death count has risen and been saved.
            OnLooseLivesRefresh();
        }
    }

    public void SetTimeText(int episode)
    {
        // The label is the first child of Games/episode n-1/PointsCanvas/EndPoint/Button.
        TimerText = GameObject.Find("Games").transform.GetChild(episode - 1).Find("PointsCanvas").transform.Find("EndPoint").transform.Find("Button").transform.GetChild(0).GetComponent<Text>();
        TimerText.text = "" + HoldOneDecimal(GV.Times[episode - 1]);
    }

    IEnumerator ClockRun()
    {
        // Counts down from this episode's limit by frame time. The loop also ends when GamesStarts
        // turns false, and only a negative remainder is treated as a timeout, which is case 2.
        float TimeRemain = GV.Times[GV.CurrentEpisode - 1];
        while ((TimeRemain >= 0) && (GV.GamesStarts == true))
        {
            TimerText.text = HoldOneDecimal(TimeRemain) + "";
            TimeRemain -= Time.deltaTime;
            yield return null;
        }

        if (TimeRemain < 0)
        {
            LooseTheGame(2);
        }
        yield return null;
    }

    /// <summary>
    /// Writes at least two whole digits and one truncated tenth: 7.38 gives "07.3" and 12.5 gives
    /// "12.5".
    /// </summary>
    string HoldOneDecimal(float time)
    {
        string whole = "";
        if (time >= 10f)
        {
            whole += Mathf.FloorToInt(time);
        }
        else
        {
            whole += "0" + Mathf.FloorToInt(time);
        }
        string tenths = "" + Mathf.FloorToInt((time - Mathf.FloorToInt(time))*10);
        return whole + "." + tenths;
    }
    /// <summary>
    /// Pads to two digits for event names, so 7 gives "1_Wins_Episode07".
    /// </summary>
    string EpisNumb(int epis)
    {
        string result = "";
        if (epis < 10)
        {
            result = "0" + epis;
        }
        else
        {
            result = "" + epis;
        }
        return result;
    }

    void ClearClones()
    {
        var Clones = GameObject.FindGameObjectsWithTag("clone");
        foreach (GameObject cl in Clones)
        {
            Destroy(cl);
        }
    }

    /// <summary>
    /// Returns 0 for an empty array.
    /// </summary>
    public int SumArray(int[] toBeSummed)
    {
        int sum = 0;

        foreach (int num in toBeSummed)
            sum += num;

        return sum;
    }

    /// <summary>
    /// Each cover is hidden once total stars reach its threshold. Otherwise the cover and all its
    /// children are shown, and child 2 shows progress as total/threshold, for example "8/" followed
    /// by the threshold.
    /// </summary>
    public void LockScreens()
    {
        //screen 1
        if ((SumArray(GV.Stars) >= GV.StarsForLevel1) )
        {
            GameObject cover = GameObject.Find("CoverLevels_16-30").gameObject;
            cover.GetComponent<Image>().enabled = false;
            for (int i = 0; i < cover.transform.childCount; i++)
            {
                cover.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        else
        {
            GameObject cover = GameObject.Find("CoverLevels_16-30").gameObject;
            cover.GetComponent<Image>().enabled = true;
            for (int i = 0; i < cover.transform.childCount; i++)
            {
                cover.transform.GetChild(i).gameObject.SetActive(true);
            }
            cover.transform.GetChild(2).GetComponent<Text>().text = "" + SumArray(GV.Stars) + "/" + GV.StarsForLevel1;
        }
        //screen 2
        if ((SumArray(GV.Stars) >= GV.StarsForLevel2) )
        {
            GameObject cover = GameObject.Find("CoverLevels_31-45").gameObject;
            cover.GetComponent<Image>().enabled = false;
            for (int i = 0; i < cover.transform.childCount; i++)
            {
                cover.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        else
        {
            GameObject cover = GameObject.Find("CoverLevels_31-45").gameObject;
            cover.GetComponent<Image>().enabled = true;
            for (int i = 0; i < cover.transform.childCount; i++)
            {
                cover.transform.GetChild(i).gameObject.SetActive(true);
            }
            cover.transform.GetChild(2).GetComponent<Text>().text = "" + SumArray(GV.Stars) + "/" + GV.StarsForLevel2;
        }
    }

    public void StartRecording()
    {
        // Recording happens only when GV.VideoReplay is 2.
        if (GV.VideoReplay == 2)
        {
            Everyplay.StartRecording();
        }
    }

    public  void StopRecording(float time)
    {
        StartCoroutine(WaitAndStopRecording(time));
    }

    /// <summary>
    /// Called by StopRecording, so the stop happens after waitTime seconds of scaled time.
    /// </summary>
    private IEnumerator WaitAndStopRecording(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Everyplay.StopRecording();
    }

    public void PlayLast()
    {
        Everyplay.StopRecording();
        Everyplay.PlayLastRecording();

    }

    public void ShowEveryplay()
    {
        Everyplay.Show();
    }

    public void Share()
    {
        Everyplay.ShowSharingModal();
    }

}
