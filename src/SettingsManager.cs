/*
 * Stores typed settings in PlayerPrefs and notifies per-key handlers when a value changes.
 * SaveSetting reads the current value, writes only if it differs, and then calls the handlers for
 * that key with the old and new values boxed as objects. SetDefaultSetting writes only absent keys
 * and saves to disk at once, whereas SaveSetting leaves saving to WriteChanges. Bools are kept as
 * the int 1 or 0.
 */
using UnityEngine;
using System.Collections.Generic;


public class SettingsManager
{
    /// <summary>
    /// Holds one multicast delegate per key; RegisterHandler combines each new handler into it.
    /// </summary>
    public static Dictionary<string, HandleSettingModified> settingChangeHandlers = new Dictionary<string, HandleSettingModified>();
    public delegate void HandleSettingModified(string key, object oldValue, object newValue);
    public static void WriteChanges() {
        PlayerPrefs.Save();
    }
    public static void SaveSetting(string settingName, float value) {
        // For an absent key PlayerPrefs returns 0, so saving 0 to a new key counts as no change
        // and writes nothing. The bool overload behaves the same way with false, leaving
        // HasSetting false.
        float oldValue = GetFloat(settingName);
        if (oldValue != value) {
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            PlayerPrefs.SetFloat(settingName, value);
            ChangedSetting(settingName, oldValue, value);
        }
    }
    public static void SaveSetting(string settingName, int value) {
        int oldValue = GetInt(settingName);
        if (oldValue != value) {
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            PlayerPrefs.SetInt(settingName, value);
            ChangedSetting(settingName, oldValue, value);
        }
    }
    public static void SaveSetting(string settingName, string value) {
        string oldValue = GetString(settingName);
        if (oldValue != value) {
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            PlayerPrefs.SetString(settingName, value);
            ChangedSetting(settingName, oldValue, value);
        }
    }
    public static void SaveSetting(string settingName, bool value) {
        bool oldValue = GetBool(settingName);
        if (oldValue != value) {
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            PlayerPrefs.SetInt(settingName, value ? 1 : 0);
            ChangedSetting(settingName, oldValue, value);
        }
    }
    public static float GetFloat(string settingName) {
        return PlayerPrefs.GetFloat(settingName);
    }
    public static int GetInt(string settingName) {
        return PlayerPrefs.GetInt(settingName);
    }
    public static string GetString(string settingName) {
        return PlayerPrefs.GetString(settingName);
    }
    public static bool GetBool(string settingName) {
        // Only an exact 1 reads as true; any other stored int reads as false.
        return PlayerPrefs.GetInt(settingName) == 1;
    }

    public static bool HasSetting(string settingName) {
        return PlayerPrefs.HasKey(settingName);
    }
    public static void SetDefaultSetting(string settingName, float defaultValue) {
        if (!PlayerPrefs.HasKey(settingName)) {
            PlayerPrefs.SetFloat(settingName, defaultValue);
            WriteChanges();
        }
    }
    public static void SetDefaultSetting(string settingName, int defaultValue) {
        if (!PlayerPrefs.HasKey(settingName)) {
            PlayerPrefs.SetInt(settingName, defaultValue);
            WriteChanges();
        }
    }
    public static void SetDefaultSetting(string settingName, string defaultValue) {
        if (!PlayerPrefs.HasKey(settingName)) {
            PlayerPrefs.SetString(settingName, defaultValue);
            WriteChanges();
        }
    }
    public static void SetDefaultSetting(string settingName, bool defaultValue) {
        if (!PlayerPrefs.HasKey(settingName)) {
            PlayerPrefs.SetInt(settingName, defaultValue ? 1 : 0);
            WriteChanges();
        }
    }

    /// <summary>
    /// Registering the same handler twice makes it run twice per change.
    /// </summary>
    public static void RegisterHandler(string key, HandleSettingModified settingHandler) {
        if (!settingChangeHandlers.ContainsKey(key)) {
            settingChangeHandlers[key] = settingHandler;
        } else {
            settingChangeHandlers[key] += settingHandler;
        }
    }

    public static void DeregisterHandler(string key, HandleSettingModified settingHandler) {
        // The key must already be registered, or the Dictionary indexer throws
        // KeyNotFoundException. Removing the last handler leaves null in the entry, which
        // ChangedSetting skips.
        settingChangeHandlers[key] -= settingHandler;
    }

    static void ChangedSetting(string key, object oldValue, object newValue) {
        HandleSettingModified handler;
        // Handlers run synchronously inside SaveSetting after the new value is written, so a
        // handler that reads the setting gets the new value.
        if (settingChangeHandlers.TryGetValue(key, out handler)) {
            if (handler != null) {
                handler(key, oldValue, newValue);
            }
        }
    }
}
