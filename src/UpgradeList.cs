/*
 * The tiers of one tiered upgrade, lowest first; UpgradeManager keeps one list per upgrade type.
 */
using System;

[Serializable]
public class UpgradeList
{
    public Upgrade[] upgrades;
}
