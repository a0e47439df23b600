/*
 * Keeps player stats in a Google Play Games cloud saved game under one fixed name. SaveAsync and
 * LoadAsync both first open the saved game, then either commit serialized bytes or read and
 * deserialize them. Opening needs a signed-in local user, and it settles cloud conflicts by
 * keeping the better of the two snapshots. Results reach the caller only through callbacks, and
 * failures arrive as false rather than as exceptions. Saving is refused until a load in this
 * instance has reached the cloud, so an unread cloud copy is not overwritten.
 */
using GooglePlayGames.BasicApi.SavedGame;
using System;
using UnityEngine;

public class PlayerStatsGPGStorage : PlayerStatsStorage
{
    private const string filename = "gpg-properties";
    /// <summary>
    /// Only LoadSavedGame sets this to true, once a read succeeds and either deserializes or finds
    /// no data. Nothing here sets it back to false.
    /// </summary>
    private bool m_DataRetrievedFromCloud = false;

    public PlayerStatsGPGStorage()
    {
    }

    public void SaveAsync(PlayerStats.Data data, Action<bool> callback)
    {
        OpenSavedGame((success, gameMetadata) =>
        {
            // A load whose deserialization failed leaves the flag false, so every later save
            // reports false without writing to the cloud.
            if (success && m_DataRetrievedFromCloud)
            {
                SaveGame(gameMetadata, data, callback);
            }
            else
            {
                callback(false);
            }
        });
    }

    public void LoadAsync(Action<bool, PlayerStats.Data> callback)
    {
        OpenSavedGame((success, gameMetadata) =>
        {
            if (success)
            {
                LoadSavedGame(gameMetadata, callback);
            }
            else
            {
                callback(false, new PlayerStats.Data());
            }
        });
    }

    private void OpenSavedGame(Action<bool, ISavedGameMetadata> callback)
    {
        // Without a signed-in user the platform is never called, and the callback runs at once
        // with null metadata.
        if (!UnityEngine.Social.localUser.authenticated)
        {
            callback(false, null);
            return;
        }

        // This catch only covers exceptions thrown while the request starts. Failures reported
        // later arrive as a non-success status in the lambda.
        try
        {
            GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithManualConflictResolution(filename, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
                true, ManualConflictResolutionCallback,
            (status, metadata) =>
            {
                var isSuccess = status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success;
                Log(isSuccess, string.Format("[SaveGame][GPG] OpenWithManualConflictResolution {0}", status));
                callback(isSuccess, metadata);
            });
        }
        catch (System.Exception e)
        {
            Debug.LogError(string.Format("[SaveGame][GPG] Failed to open saved game: {0}", e));
            callback(false, null);
        }
    }

    /// <summary>
    /// Each raw copy is deserialized on its own, and a copy that is null or fails to deserialize
    /// counts as invalid. If both are valid, original wins only when CompareData ranks it strictly
    /// better, so a tie such as both at age 2 with 600 seconds goes to unmerged. If only unmerged
    /// is valid it wins. Every other case, including both invalid, keeps original.
    /// </summary>
    private void ManualConflictResolutionCallback(GooglePlayGames.BasicApi.SavedGame.IConflictResolver resolver, ISavedGameMetadata original, byte[] originalDataRaw, ISavedGameMetadata unmerged, byte[] unmergedDataRaw)
    {
        Debug.Log(string.Format("[SaveGame][GPG] Resolve conflicts: {0} vs {1} total play time", original.TotalTimePlayed, unmerged.TotalTimePlayed.ToString()));

        var originalData = new PlayerStats.Data();
        var unmergedData = new PlayerStats.Data();

        bool originalDataValid = false;
        bool unmergedDataValid = false;

        if (originalDataRaw != null)
        {
            try
            {
                originalData = PlayerStatsUtil.DeserializeFromByteArray(originalDataRaw);
                originalDataValid = true;
            }
            catch (Exception e)
            { }
        }

        if (unmergedDataRaw != null)
        {
            try
            {
                unmergedData = PlayerStatsUtil.DeserializeFromByteArray(unmergedDataRaw);
                unmergedDataValid = true;
            }
            catch (Exception e)
            { }
        }

        if (originalDataValid && unmergedDataValid)
        {
            if (PlayerStatsUtil.CompareData(originalData, unmergedData))
            {
                resolver.ChooseMetadata(original);
            }
            else
            {
                resolver.ChooseMetadata(unmerged);
            }
        }
        else if (unmergedDataValid)
        {
            resolver.ChooseMetadata(unmerged);
        }
        else
        {
            resolver.ChooseMetadata(original);
        }
    }

    private void SaveGame(ISavedGameMetadata gameMetadata, PlayerStats.Data data, Action<bool> callback)
    {
        try
        {
            byte[] dataArr = PlayerStatsUtil.SerializeToByteArray(data);

            var gpg = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

            // The metadata's played time comes from the data itself; for example, m_PlayedTime
            // 3600 becomes a one-hour TimeSpan.
            SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedPlayedTime(TimeSpan.FromSeconds(data.m_PlayedTime))
                .WithUpdatedDescription("Saved game at " + DateTime.Now)
                .Build();

            gpg.CommitUpdate(gameMetadata, update, dataArr,
            (status, game) =>
            {
                var isSuccess = status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success;
                Log(isSuccess, string.Format("[SaveGame][GPG] CommitUpdate {0}", status));
                callback(isSuccess);
            });
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("[SaveGame][GPG] Failed to save game: {0}", e));
            callback(false);
        }
    }

    private void LoadSavedGame(ISavedGameMetadata gameMetadata, Action<bool, PlayerStats.Data> callback)
    {
        try
        {
            GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(gameMetadata,
            (status, savedData) =>
            {
                var isSuccess = status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success;
                Log(isSuccess, string.Format("[SaveGame][GPG] ReadBinaryData {0}", status));

                // Unless bytes were read and deserialized, the caller gets false together with the
                // empty Data created here.
                var loadSuccess = false;
                var data = new PlayerStats.Data();
                if (isSuccess && savedData != null)
                {
                    try
                    {
                        data = PlayerStatsUtil.DeserializeFromByteArray(savedData);
                        loadSuccess = true;
                        m_DataRetrievedFromCloud = true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(string.Format("[SaveGame][GPG] Failed to deserialize saved game: {0}", e));
                    }
                }
                else if (isSuccess && savedData == null)
                {
                    // An empty cloud slot is not a load success, but it still unlocks saving.
                    Debug.Log("[SaveGame][GPG] No data saved to the Cloud yet");
                    m_DataRetrievedFromCloud = true;
                }

                callback(loadSuccess, data);
            });
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("[SaveGame][GPG] Failed to load saved game: {0}", e));
            callback(false, new PlayerStats.Data());
        }
    }

    /// <summary>
    /// Successful statuses go to Debug.Log and failed ones to Debug.LogError.
    /// </summary>
    private static void Log(bool info, string message)
    {
        if (info)
            Debug.Log(message);
        else
            Debug.LogError(message);
    }
}
