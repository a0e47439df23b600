/*
 * Stores player stats in a local file through PlayerStatsUtil, behind the same callback-style save
 * and load as the other storages. Both methods finish synchronously, so the callback has already
 * run by the time they return.
 */
using System;
using UnityEngine;

public class PlayerStatsLocalStorage : PlayerStatsStorage
{
    private const string kFilename = "properties";

    public PlayerStatsLocalStorage()
    {
    }

    public void SaveAsync(PlayerStats.Data data, Action<bool> callback)
    {
        try
        {
            PlayerStatsUtil.SerializeToFile(data, kFilename);
            callback(true);
        }
        catch (Exception e)
        {
            callback(false);
        }
    }

    public void LoadAsync(Action<bool, PlayerStats.Data> callback)
    {
        // A missing file and a file that fails to deserialize both report false with an empty
        // Data.
        if (PlayerStatsUtil.SaveFileExists(kFilename))
        {
            try
            {
                PlayerStats.Data data = PlayerStatsUtil.DeserializeFromFile(kFilename);
                callback(true, data);
            }
            catch (Exception e)
            {
                callback(false, new PlayerStats.Data());
            }
        }
        else
        {
            Debug.Log("[SaveGame][Local] Savegame does not exist yet");
            callback(false, new PlayerStats.Data());
        }
    }
}
