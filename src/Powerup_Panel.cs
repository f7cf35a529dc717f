using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

/// <summary>
/// One of the three choice panels; the power-up it shows is set through SetPowerUpUI and applied on
/// selection.
/// </summary>
public class Powerup_Panel : MonoBehaviour
{
    public PowerUp powerUp; // The PowerUp scriptable object that this UI represents
    public Image image; // The UI image to display the power-up icon
    public TextMeshProUGUI nameUI; // The UI text element to display the power-up name
    public TextMeshProUGUI description; // The UI text element to display the power-up description

    public MMF_Player selectPowerUpFeedback;
    public MMF_Player randomPowerUpFeedback;
    public MMF_Player updatePanelFeedback;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update the UI with the stats from the PowerUp
    public void UpdatePanel()
    {
        // The feedback starts before the fields are rewritten, so it can animate over the change.
        updatePanelFeedback?.PlayFeedbacks();
        image.sprite = powerUp.icon;
        nameUI.text = powerUp.powerUpName;
        description.text = powerUp.description;
    }

    public void SetPowerUpUI(PowerUp newPowerUp)
    {
        powerUp = newPowerUp;
        UpdatePanel();
    }

    public void ApplyPowerUp()
    {
        // ApplyUpgrade also closes the panel UI and decrements the pending count, so the feedback
        // below plays after the panel is hidden.
        UpgradeManager.Instance.ApplyUpgrade(powerUp);
        // "Mystery Gamble" is matched by display name, so renaming that asset silently switches it
        // to the normal select feedback.
        if (powerUp.powerUpName == "Mystery Gamble")
        {
            randomPowerUpFeedback?.PlayFeedbacks();
        }
        else
        {
            selectPowerUpFeedback?.PlayFeedbacks();
        }
    }
}
