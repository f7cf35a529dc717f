/*
 * Runs the upgrade choice screen and applies the chosen upgrades to the stats they change. Each
 * frame, Update moves upgradeReciever's held value into UpgradesToApply. While any upgrades are
 * pending and the screen is closed, it fills the three panels with random PowerUps and opens the
 * screen, which pauses time through MMTimeManager and frees the cursor. A panel's ApplyPowerUp
 * calls ApplyUpgrade, which applies the effect, lowers the pending count and closes the screen, so
 * the next Update reopens it if more remain. Effects write into PlayerMovement, MyGameManager,
 * SphereManager and this class's boost fields. The PowerUp assets themselves keep currentValue and
 * numApplied, which NewGame resets through ResetUpgrade.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;

public class UpgradeManager : MonoBehaviour
{
    // UI page
    public Powerup_Panel powerup_panel1;
    public Powerup_Panel powerup_panel2;
    public Powerup_Panel powerup_panel3;

    // upgrade value store
    public float currentBlastBoost = 1f; // Store the player's current blast boost
    /// <summary>
    /// SphereScript applies this growth boost to types containing "Normal", and
    /// currentGrowthBoostRare to every other type.
    /// </summary>
    public float currentGrowthBoostNormal = 1f; // Store the player's current growth boost
    public float currentGrowthBoostRare = 1f; // Store the player's current growth boost

    // upgrade data details
    public List<PowerUp> powerUps;

    // pending upgrades
    public int UpgradesToApply;

    // upgrades applied
    public int AppliedUpgrades;

    // upgrade UI open or not
    private bool UIOpen = false;

    public float beforeOpentimescale = 1;
    /// <summary>
    /// Each child of this bar is an icon whose name contains a powerUpName, and its child at index
    /// 1 is the count badge.
    /// </summary>
    public GameObject powerupBar;

    public MMF_Player openUpgradeUIFeedback;
    public MMF_Player closeUpgradeUIFeedback;
    public MMF_Player mysteryGambleFeedback;


    // upgrade manager instance
    public static UpgradeManager Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void OpenUpgradeUI()
    {
        // The feedback plays only when the screen goes from closed to open, while the rest runs on
        // every call.
        if (!UIOpen)
        {
            openUpgradeUIFeedback?.PlayFeedbacks();
        }

        UnlockAndShowCursor();
        UIOpen = true;
        // The current time scale is saved before it is set to 0, which pauses the game while
        // choosing.
        beforeOpentimescale = MMTimeManager.Instance.CurrentTimeScale;
        MMTimeManager.Instance.SetTimeScaleTo(0f);

        powerup_panel1.gameObject.SetActive(true);
        powerup_panel2.gameObject.SetActive(true);
        powerup_panel3.gameObject.SetActive(true);
    }

    public void CloseUpgradeUI()
    {
        if (UIOpen)
        {
            closeUpgradeUIFeedback?.PlayFeedbacks();
        }

        LockAndHideCursor();
        UIOpen = false;
        // Closing always sets the time scale back to 1.
        MMTimeManager.Instance.SetTimeScaleTo(1f);

        powerup_panel1.gameObject.SetActive(false);
        powerup_panel2.gameObject.SetActive(false);
        powerup_panel3.gameObject.SetActive(false);
    }

    public void NewGame()
    {
        AppliedUpgrades = 0;
        UpgradesToApply = 0;
        CloseUpgradeUI();
        foreach (PowerUp powerUp in powerUps)
        {
            ResetUpgrade(powerUp);
        }

        // All bar icons and their count badges are hidden, matching the reset numApplied values.
        for (int i = 0; i < powerupBar.transform.childCount; i++)
        {
            Transform powerUpIcon = powerupBar.transform.GetChild(i);
            powerUpIcon.GetChild(1).gameObject.SetActive(false);
            powerUpIcon.gameObject.SetActive(false);
        }
    }

    public void SelectRandomUpgrades()
    {
        System.Random random = new System.Random();

        // This shuffles by random sort keys and takes the first three, so powerUps must hold at
        // least three entries for the indexing below.
        List<PowerUp> randomThreeElements = powerUps.OrderBy(item => random.Next()).Take(3).ToList();
        powerup_panel1.SetPowerUpUI(randomThreeElements[0]);
        powerup_panel2.SetPowerUpUI(randomThreeElements[1]);
        powerup_panel3.SetPowerUpUI(randomThreeElements[2]);
    }

    public void ApplyUpgrade(PowerUp powerUp)
    {
        LetUpgradeTakeEffect(powerUp);
        // The pending count drops only after the effect is applied, and Update reopens the screen
        // while it stays above zero.
        UpgradesToApply--;
        CloseUpgradeUI();
    }

    public void LetUpgradeTakeEffect(PowerUp powerUp)
    {
        switch (powerUp.powerUpName)
        {
            case "Blast Boost":
                // Each pick adds initialValue × (upgradeValue − 1), so growth is additive. With
                // initial 1 and upgrade 1.2, the values go 1, 1.2, 1.4, and an initialValue of 0
                // adds nothing.
                currentBlastBoost += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = currentBlastBoost;
                break;

            case "Ricochet Rise":
                // The bounce count grows by the truncated upgradeValue each pick.
                PlayerMovement.Instance.bulletbounces += (int)powerUp.upgradeValue;
                powerUp.currentValue = PlayerMovement.Instance.bulletbounces;
                break;
            case "Bullet Blitz":
                PlayerMovement.Instance.bulletSpeed += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = PlayerMovement.Instance.bulletSpeed;
                break;

            case "Chain Chance+":
                MyGameManager.Instance.comboTime += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = MyGameManager.Instance.comboTime;
                // The combo bar's maximum is kept equal to the new combo time so the bar fills to
                // the full duration.
                MyGameManager.Instance.comboBarTime.MaxValue = MyGameManager.Instance.comboTime;
                break;
            case "Quickfire":
                PlayerMovement.Instance.fireRate += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = PlayerMovement.Instance.fireRate;
                break;

            case "Precious Pop":
                currentGrowthBoostRare += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = currentGrowthBoostRare;
                break;
            case "Jetpack Jolt":
                PlayerMovement.Instance.speed += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = PlayerMovement.Instance.speed;
                break;

            case "Laser Burst":
                PlayerMovement.Instance.LaserDuration += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                // The first pick also switches the laser on, and ResetUpgrade switches it back
                // off.
                PlayerMovement.Instance.LaserEnabled = true;
                powerUp.currentValue = PlayerMovement.Instance.LaserDuration;
                break;

            case "Lucky Charm":
                // A higher temperature adds more noise to SpawnSphere's scores, so lower-scored
                // prefabs win more often.
                SphereManager.Instance.boltzmanTemperature += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = SphereManager.Instance.boltzmanTemperature;
                break;

            case "Missile Moment": // Missile
                PlayerMovement.Instance.MissleEnabled = true;
                PlayerMovement.Instance.MissleExplosionRadius += powerUp.initialValue == 0 ? 0 : (powerUp.upgradeValue * powerUp.initialValue - powerUp.initialValue);
                powerUp.currentValue = PlayerMovement.Instance.MissleExplosionRadius;
                break;

            case "Mystery Gamble":

                System.Random random = new System.Random();

                // Slots 0 and 1 are applied, each replaced by slot 2 when its name is "Mystery
                // Gamble". The recursive calls count, record and show those upgrades as usual.
                List<PowerUp> randomThreeElements = powerUps.OrderBy(item => random.Next()).Take(3).ToList();

                // can't choose mystery gamble
                if (randomThreeElements[0].name != "Mystery Gamble")
                {
                    LetUpgradeTakeEffect(randomThreeElements[0]);
                }
                else
                {
                    LetUpgradeTakeEffect(randomThreeElements[2]);
                }

                if (randomThreeElements[1].name != "Mystery Gamble")
                {
                    LetUpgradeTakeEffect(randomThreeElements[1]);
                }
                else
                {
                    LetUpgradeTakeEffect(randomThreeElements[2]);
                }

                mysteryGambleFeedback?.PlayFeedbacks();

                break;

            case "Suppress Surge":
                // Unlike the additive cases, this multiplies, so repeated picks compound: 0.8
                // gives 0.8 and then 0.64.
                currentGrowthBoostNormal *= powerUp.upgradeValue;
                powerUp.currentValue = currentGrowthBoostNormal;
                break;

            case "Clock Boost":
                // Time is granted before the value grows. After a reset to an initial 10 with
                // upgrade 1.5, the picks add 10, then 15, then 22.5.
                MyGameManager.Instance.ChangeTime(powerUp.currentValue);
                powerUp.currentValue *= powerUp.upgradeValue;
                break;
        }

        // The gamble itself is not counted, though each upgrade it triggers counts through
        // recursion.
        if (powerUp.powerUpName != "Mystery Gamble")
        {
            AppliedUpgrades++;
        }

        // numApplied counts every pick, including gambles, and drives the bar badge below.
        powerUp.numApplied++;

        for (int i = 0; i < powerupBar.transform.childCount; i++)
        {
            if (powerupBar.transform.GetChild(i).name.Contains(powerUp.powerUpName))
            {
                Transform target = powerupBar.transform.GetChild(i);
                target.gameObject.SetActive(true);

                // The first application only shows the icon, and from the second on the badge
                // shows the count.
                if (powerUp.numApplied <= 1)
                {
                    break;
                }

                target.GetChild(1).gameObject.SetActive(true);
                target.GetChild(1).GetComponentInChildren<TextMeshProUGUI>().text = powerUp.numApplied.ToString();
                break;

            }
        }
    }

    public void ResetUpgrade(PowerUp powerUp)
    {
        // The asset's values are restored first, and the switch then copies initialValue back into
        // the stat it drives.
        powerUp.currentValue = powerUp.initialValue;
        powerUp.numApplied = 0;

        switch (powerUp.powerUpName)
        {
            case "Blast Boost":
                currentBlastBoost = powerUp.initialValue;
                break;

            case "Ricochet Rise":
                PlayerMovement.Instance.bulletbounces = (int)powerUp.initialValue;
                break;

            case "Bullet Blitz":
                PlayerMovement.Instance.bulletSpeed = powerUp.initialValue;
                break;

            case "Chain Chance+":
                MyGameManager.Instance.comboTime = powerUp.initialValue;
                // The combo bar range is reset to start at 0 and end at the restored combo time.
                MyGameManager.Instance.comboBarTime.GetComponentInChildren<ValueBar>().MinValue = 0;
                MyGameManager.Instance.comboBarTime.MaxValue = MyGameManager.Instance.comboTime;
                break;

            case "Quickfire":
                PlayerMovement.Instance.fireRate = powerUp.initialValue;
                break;

            case "Precious Pop":
                currentGrowthBoostRare = powerUp.initialValue;
                break;

            case "Jetpack Jolt":
                PlayerMovement.Instance.speed = powerUp.initialValue;
                break;

            case "Laser Burst":
                PlayerMovement.Instance.LaserDuration = powerUp.initialValue;
                PlayerMovement.Instance.LaserEnabled = false;
                break;

            case "Lucky Charm":
                SphereManager.Instance.boltzmanTemperature = powerUp.initialValue;
                break;

            case "Missile Moment":
                PlayerMovement.Instance.MissleEnabled = false;
                PlayerMovement.Instance.MissleExplosionRadius = powerUp.initialValue;
                break;

            // Gamble and Clock Boost change no stored stat, so resetting the asset values is
            // enough for them.
            case "Mystery Gamble":
                break;

            case "Suppress Surge":
                currentGrowthBoostNormal = powerUp.initialValue;
                break;

            case "Clock Boost":
                break;
        }
    }

    void Update()
    {
        // The held value is truncated to whole upgrades and cleared, so each collected value is
        // added once.
        if (MyGameManager.Instance.upgradeReciever.holdingValue > 0)
        {
            UpgradesToApply += (int)MyGameManager.Instance.upgradeReciever.holdingValue;
            MyGameManager.Instance.upgradeReciever.ResetValue();
        }

        // This reopens the screen on the frame after a close whenever upgrades are still pending.
        if (UpgradesToApply > 0 && !UIOpen)
        {
            SelectRandomUpgrades();
            OpenUpgradeUI();
        }
    }

    private void LockAndHideCursor()
    {
        // A locked, hidden cursor returns control to gameplay, the reverse of UnlockAndShowCursor.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void UnlockAndShowCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
