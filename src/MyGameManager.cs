/*
 * Runs the game session as a singleton: it switches between main menu, settings and play, counts
 * down the timer, and turns values delivered to three receivers into score and extra time. Score
 * also feeds a combo whose threshold doubles with each advance and which lapses when comboTime
 * passes without an advance. GameOver saves the high score to PlayerPrefs and returns spheres and
 * bullets to the ObjectPooler. NewGame clears pooled objects, resets the receivers, timer and
 * combo, restarts the sphere and upgrade managers and enters play. Update only advances the game
 * while playerCanMoveAndShoot is set, which SetInGame sets and the menu and settings methods
 * clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using TMPro;
using System.Globalization;
using Unity.VisualScripting;
using UnityEngine.Rendering;


public class MyGameManager : MonoBehaviour
{
    public int maxNumSpheres = 2000;


    public static MyGameManager Instance { get; private set; }

    /// <summary>
    /// A second copy destroys itself. The surviving instance loads the stored high score, then
    /// CloseSettings (which already calls SetMainMenu because isInMainMenu starts true) and
    /// SetMainMenu bring up the menu with time scale 1.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        if(PlayerPrefs.HasKey("HighScore"))
        {
            highScore = PlayerPrefs.GetInt("HighScore");
        }
        CloseSettings();
        SetMainMenu();
    }

    private void Update()
    {
        // Pause, Escape or P toggles the settings screen from either the menu or play.
        if (Input.GetKeyDown(KeyCode.Pause) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.P))
        {
            if (isInSettings){
                CloseSettings();
            }
            else
            {
                OpenSettings();
            }
        }
        if (playerCanMoveAndShoot)
        {
            // Worked example: with the default of 600, timeDecay is 1 at game start, about 0.37
            // after 600 seconds and about 0.14 after 1200.
            timeDecay = Mathf.Exp(-(Time.time - gameStartTime)/ timeAfterWhichMultiplierHasExponetiallyDecayedTo1OverESoThatTheGameCannotGoOnForEver);
            timeLeft -= Time.deltaTime;
            timerText.text = timeLeft.ToString("F2");
            // Fires once, more than one second after the last advance. Setting lastComboAdvance to
            // MaxValue blocks repeats until the next advance. It runs before the lapse check below,
            // so a combo that lapses in the same frame still sounds.
            if (lastComboAdvance - Time.time < -1 && comboMultiplier >= 2)
            {
                lastComboAdvance = float.MaxValue;
                int comboIndex = 0;
                // Multipliers 2 to 9 pick children 0 to 7 of Combo, and anything above 9 reuses
                // child 7.
                if (comboMultiplier > 9)
                {
                    comboIndex = 7;
                }
                else
                {
                    comboIndex = comboMultiplier - 2;
                }
                Combo.GetChild(comboIndex).GetComponent<AudioSource>().Play();
            }
            // Each combo advance resets timeLastComboExtension, so the combo lapses once comboTime
            // seconds pass without another advance. The bar below shows the seconds remaining.
            if (Time.time - timeLastComboExtension > comboTime)
            {
                ResetCombo();
            }
            comboBarTime.SetValuebar(comboTime - (Time.time - timeLastComboExtension));
            // GameOver calls SetMainMenu, which clears playerCanMoveAndShoot, so this block stops
            // running and GameOver fires once per game.
            if (timeLeft <= 0)
            {
                GameOver();
            }else if(timeLeft < timeLowWarning)
            {
                // time is running out
                if (!timelowWarningPlaying) {
                    timeLowFeedback?.PlayFeedbacks();
                    timelowWarningPlaying = true;
                }
            }
            else
            {
                if (timelowWarningPlaying)
                {
                    timeLowFeedback?.StopFeedbacks();
                    timelowWarningPlaying= false;

                }
            }
            // The cast truncates and ResetValue then discards the fraction, so a holding value of
            // 2.9 scores 2.
            if (pointReciever.holdingValue > 0)
            {
                ChangeScore((int)pointReciever.holdingValue);
                pointReciever.ResetValue();
            }
            if(timeReciever.holdingValue > 0)
            {
                ChangeTime(timeReciever.holdingValue);
                timeReciever.ResetValue();
            }
        }
    }
    public void QuitGame()
    {
        Application.Quit();
    }

    public void SetMainMenu()
    {
        // High scores use German digit grouping, so 12345 shows as 12.345.
        foreach (TextMeshPro theText in highScoreTextsWorld)
        {
            theText.text = highScore.ToString("N0", new CultureInfo("de-DE"));
        }
        foreach (TextMeshProUGUI theText in highScoreTextsUI)
        {
            theText.text = highScore.ToString("N0", new CultureInfo("de-DE"));
        }
        mainMenuVirtualCamera.SetActive(true);
        mainMenu.SetActive(true);
        Overlay.SetActive(false);
        playerCanMoveAndShoot = false;
        PlayerModel.SetActive(false);
        isInMainMenu = true;
        UnlockAndShowCursor();
    }

    /// <summary>
    /// Enters play: it hides the menus, shows the overlay and crosshair, locks the cursor and lets
    /// PlayerMovement and Update act again. It does not reset the round; NewGame does that before
    /// calling it.
    /// </summary>
    public void SetInGame()
    {
        PlayerMovement.Instance.crosshair.SetActive(true);
        mainMenuVirtualCamera.SetActive(false);
        mainMenu.SetActive(false);
        Overlay.SetActive(true);
        playerCanMoveAndShoot = true;
        PlayerModel.SetActive(false);

        isInMainMenu = false;
        LockAndHideCursor();


        returnPlayFeedback?.PlayFeedbacks();
    }

    public float beforeOpenTimescale = 1f;
    public void OpenSettings()
    {
        UnlockAndShowCursor();
        PlayerMovement.Instance.crosshair.SetActive(false);
        // The current scale is stored before any change. Time is frozen only when settings open
        // during play, so the menu keeps running behind settings.
        beforeOpenTimescale = MMTimeManager.Instance.CurrentTimeScale;
        if (!isInMainMenu)
        {
            MMTimeManager.Instance.SetTimeScaleTo(0);
        }
        mainMenu.SetActive(false);
        Overlay.SetActive(false);
        settingsMenu.SetActive(true);
        playerCanMoveAndShoot = false;
        PlayerModel.SetActive(false);
        isInSettings = true;
        openSettingsFeedback?.PlayFeedbacks();
    }

    public void CloseSettings()
    {
        // Time scale returns to 1 whatever was stored. The screen to return to is chosen by
        // isInMainMenu, which OpenSettings leaves untouched.
        MMTimeManager.Instance.SetTimeScaleTo(1);
        isInSettings = false;
        settingsMenu?.SetActive(false);
        if (isInMainMenu)
        {
            SetMainMenu();
        }
        else
        {
            SetInGame();
        }
    }

    public bool isInMainMenu = true;

    private void LockAndHideCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void UnlockAndShowCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }


    public void GameOver()
    {
        gameOverFeedback?.PlayFeedbacks();
        timeLowFeedback?.StopFeedbacks();

        // ChangeScore already raises highScore as soon as score passes it, so at this point a new
        // record makes the two equal. Using <= is what lets that record, or a tie, be saved.
        if (highScore <= score)
        {
            highScore = score;
            foreach(TextMeshPro theText in highScoreTextsWorld)
            {
                theText.text = highScore.ToString("N0", new CultureInfo("de-DE"));
            }
            foreach (TextMeshProUGUI theText in highScoreTextsUI)
            {
                theText.text = highScore.ToString("N0", new CultureInfo("de-DE"));
            }
            PlayerPrefs.SetInt("HighScore", score);
            PlayerPrefs.Save();
        }
        // Collection spheres still in flight are left alone here; NewGame returns them before the
        // next round.
        foreach (SphereScript theScript in FindObjectsOfType<SphereScript>())
        {
            ObjectPooler.Instance.ReturnToPool(theScript.type, theScript.gameObject);
        }
        foreach (BulletScript bullet in FindObjectsOfType<BulletScript>())
        {
            ObjectPooler.Instance.ReturnToPool("bullet", bullet.gameObject);
        }
        SphereManager.Instance.NewGame();
        UnlockAndShowCursor();
        SetMainMenu();
    }

    public void NewGame()
    {
        foreach (SphereScript theScript in FindObjectsOfType<SphereScript>())
        {
            ObjectPooler.Instance.ReturnToPool(theScript.type, theScript.gameObject);
        }
        foreach (BulletScript bullet in FindObjectsOfType<BulletScript>())
        {
            ObjectPooler.Instance.ReturnToPool("bullet", bullet.gameObject);
        }
        foreach (CollectionSphere collectionsphere in FindObjectsOfType<CollectionSphere>())
        {
            ObjectPooler.Instance.ReturnToPool(collectionsphere.collectionTag, collectionsphere.gameObject);
        }
        upgradeReciever.ResetValue();
        pointReciever.ResetValue();
        timeReciever.ResetValue();
        // Resetting gameStartTime restarts the timeDecay curve.
        gameStartTime = Time.time;

        timeLeft = startTime;
        score = 0;
        // With no stored record the flag starts set, so the first game never plays the new-record
        // feedback.
        if(highScore > 0)
        {
            highScoreFeedbackPlayed = false;
        }
        else
        {
            highScoreFeedbackPlayed = true;
        }
        
        Box.transform.localScale = Vector3.one * gameScale;
        scoreText.text = score.ToString("N0", new CultureInfo("de-DE"));
        foreach (TextMeshPro theText in highScoreTextsWorld)
        {
            theText.text = highScore.ToString("N0", new CultureInfo("de-DE"));
        }
        foreach (TextMeshProUGUI theText in highScoreTextsUI)
        {
            theText.text = highScore.ToString("N0", new CultureInfo("de-DE"));
        }
        SphereManager.Instance.NewGame();
        UpgradeManager.Instance.NewGame();
        PlayerMovement.Instance.transform.position = Vector3.zero;
        PlayerMovement.Instance.GetComponent<Rigidbody>().velocity = Vector3.zero;
        ResetCombo();
        LockAndHideCursor();
        SetInGame();

        newGameFeedback?.PlayFeedbacks();
    }
    public MMF_Player comboMultiplierAdvancedFeedback;
    public MMF_Player comboLostFeedback;
    public ValueBar comboBar;

    public ValueBar comboBarTime;

    public int comboMultiplier = 1;
    private float timeLastComboExtension;
    public float comboTime = 1;
    public int comboTreshold = 1000;

    public int comboTresholdInital = 1000;

    /// <summary>
    /// Holds the time of the last combo advance, or MaxValue once its sound has played, which keeps
    /// the check in Update false.
    /// </summary>
    public float lastComboAdvance = float.MaxValue;

    public void ChangeScore(int addScore)
    {

        addScoreFeedback?.PlayFeedbacks();
        // Score is multiplied by the combo, but comboScore below receives the raw amount.
        score += addScore * comboMultiplier;
        scoreText.text = score.ToString("N0", new CultureInfo("de-DE"));
        if (score > highScore)
        {
            highScore = score;
            if (!highScoreFeedbackPlayed)
            {
                highScoreFeedback?.PlayFeedbacks();
                highScoreFeedbackPlayed = true;
            }
        }
        AddComboScore(addScore);
        }
    public void AddComboScore(int addScore)
    {

        comboScore += addScore;
        // Worked example with an initial threshold of 1000: a comboScore of 1500 passes 1000, so
        // the bar's minimum becomes 1000, the threshold becomes 1000·2^1 = 2000 and the multiplier
        // becomes 2, labelled Combo. Passing 2000 later gives threshold 4000, multiplier 3 and the
        // label Combo X2. The loop handles several thresholds crossed by one large addition.
        while (comboScore > comboTreshold)
        {
            comboMultiplierAdvancedFeedback?.PlayFeedbacks();
            comboBar.MinValue = comboTreshold;
            comboTreshold = comboTresholdInital * (int)(Mathf.Pow(2, comboMultiplier));
            comboMultiplier++;
            timeLastComboExtension = Time.time;
            comboBar.gameObject.SetActive(true);
            comboBar.text.text = comboMultiplier == 2 ? "Combo" : "Combo X" + (comboMultiplier-1).ToString();
            comboBar.MaxValue = comboTreshold;
            lastComboAdvance = Time.time;
        }

        if (comboMultiplier > 1)
        {
            comboBar.SetValuebar(comboScore);
        }
    }
    /// <summary>
    /// Plays the lost feedback only if a combo was active, then restores the multiplier and
    /// threshold to their starting values and restarts the lapse timer.
    /// </summary>
    public void ResetCombo()
    {
        if (comboMultiplier > 1)
        {
            comboLostFeedback?.PlayFeedbacks();
        }
        comboScore = 0;
        timeLastComboExtension = Time.time;
        comboMultiplier = 1; comboTreshold = comboTresholdInital;
        comboBar.gameObject.SetActive(false);
    }
    public void ChangeTime(float addTime)
    {
        addTimeFeedback?.PlayFeedbacks();
        // Bonus time shrinks once the clock is above startTime. With startTime 30 and 60 seconds
        // left, the factor is e^-1, so 10 added becomes about 3.7; at or below 30 seconds it is
        // added in full.
        if(timeLeft> startTime)
        {
            addTime *= Mathf.Exp(-timeLeft/(2*startTime));
        }
        timeLeft = timeLeft + addTime;
        timerText.text = timeLeft.ToString("F2");
        
    }

    public int score = 0;
    public int comboScore = 0;
    public float startTime = 30f;
    /// <summary>
    /// timeLeft is private and is set from startTime by NewGame.
    /// </summary>
    float timeLeft = 30f;
    public float timeLowWarning = 5f;

    public MMF_Player timeLowFeedback;
    public bool timelowWarningPlaying = false;


    /// <summary>
    /// Uniform scale given to Box at each new game.
    /// </summary>
    public float gameScale = 0.3f;

    public GameObject Box;

    public TextMeshProUGUI scoreText;

    public List<TextMeshProUGUI> highScoreTextsUI = new List<TextMeshProUGUI>();
    public List<TextMeshPro> highScoreTextsWorld = new List<TextMeshPro>();

    public TextMeshProUGUI timerText;
    public float gameStartTime;

    public GameObject mainMenu;
    public GameObject settingsMenu;
    public GameObject mainMenuVirtualCamera;
    public GameObject Overlay;
    public bool playerCanMoveAndShoot = false;
    public GameObject PlayerModel;
    public bool isInSettings = false;

    public MMF_Player openSettingsFeedback;
    public MMF_Player returnPlayFeedback;
    public MMF_Player gameOverFeedback;
    public MMF_Player newGameFeedback;
    public MMF_Player addScoreFeedback;
    public MMF_Player addTimeFeedback;

    /// <summary>
    /// Time constant, in seconds, of the timeDecay curve.
    /// </summary>
    public float timeAfterWhichMultiplierHasExponetiallyDecayedTo1OverESoThatTheGameCannotGoOnForEver = 600;
    /// <summary>
    /// Update reads the point and time receivers; NewGame resets all three.
    /// </summary>
    public CollectionSphereReciever upgradeReciever;
    public CollectionSphereReciever pointReciever;
    public CollectionSphereReciever timeReciever;
    public Transform Combo;
    public float timeDecay = 0;

    public int highScore = 0;
    public MMF_Player highScoreFeedback;
    public bool highScoreFeedbackPlayed = false;
}
