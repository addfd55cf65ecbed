/*
 * Data asset for one upgrade: display text, icon, level requirement, UpgradeType and tier.
 */
using System;
using UnityEngine;

[Serializable]
public class Upgrade : ScriptableObject
{
    public string title;
    [TextArea]
    public string description;
    public Sprite icon;
    public int levelRequirement;
    public UpgradeType upgradeType;
    public int tier;
}
