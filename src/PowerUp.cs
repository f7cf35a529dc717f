/*
 * Asset holding one power-up's display data, its starting and per-upgrade values, its current
 * value and its application count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewPowerUp", menuName = "PowerUp", order = 1)]
public class PowerUp : ScriptableObject
{
    public string powerUpName;
    public string description;
    public Sprite icon;

    public float initialValue;
    public float upgradeValue;

    public float currentValue;

    public int numApplied;
}
