/*
 * Wraps PlayerPrefs behind the PersistenceKey enum, turning each enum value into a prefixed string
 * key. Every setter saves to disk immediately, and getters return the PlayerPrefs default for keys
 * never written. Reset walks all enum values and writes integer 0 to each.
 */
using System;
using UnityEngine;

public static class PersistenceHelper
{
    #region Set Methods

    public static void SetBool(PersistenceKey key, bool value)
    {
        PlayerPrefs.SetInt(StringKeyForPersistenceKey(key), value ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Any nonzero stored int reads as true, matching the 1 or 0 written by SetBool.
    /// </summary>
    public static bool GetBool(PersistenceKey key)
    {
        return PlayerPrefs.GetInt(StringKeyForPersistenceKey(key)) != 0;
    }

    public static void SetInt(PersistenceKey key, int value)
    {
        PlayerPrefs.SetInt(StringKeyForPersistenceKey(key), value);
        PlayerPrefs.Save();
    }

    public static int GetInt(PersistenceKey key)
    {
        return PlayerPrefs.GetInt(StringKeyForPersistenceKey(key));
    }

    public static void SetFloat(PersistenceKey key, float value)
    {
        PlayerPrefs.SetFloat(StringKeyForPersistenceKey(key), value);
        PlayerPrefs.Save();
    }

    public static float GetFloat(PersistenceKey key)
    {
        return PlayerPrefs.GetFloat(StringKeyForPersistenceKey(key));
    }

    public static void SetString(PersistenceKey key, string value)
    {
        PlayerPrefs.SetString(StringKeyForPersistenceKey(key), value);
        PlayerPrefs.Save();
    }

    public static string GetString(PersistenceKey key)
    {
        return PlayerPrefs.GetString(StringKeyForPersistenceKey(key));
    }

    #endregion

    #region Helpers

    /// <summary>
    /// A member Foo is stored as KEY_Foo, so renaming a member loses its stored value.
    /// </summary>
    private static string StringKeyForPersistenceKey(PersistenceKey key)
    {
        return "KEY_" + key.ToString();
    }

    #endregion

    // Reset persistence to default
    public static void Reset()
    {
        // Each key is overwritten as an int, with one disk save per key through SetInt; afterwards
        // GetBool reads false and GetInt reads 0 for every key.
        PersistenceKey[] keys = (PersistenceKey[])Enum.GetValues (typeof(PersistenceKey));
        foreach (PersistenceKey key in keys) {
            SetInt (key, 0);
        }
    }
}
