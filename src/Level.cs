/*
 * Asset data pairing a level's regular opponent class with its boss classes.
 */
using UnityEngine;

public class Level : ScriptableObject
{
    public EnemyClass mookClass;
    public EnemyClass[] bossClasses;
}
