/*
 * Saves and loads one PlayerStats.Data as a file named by kFilename through PlayerStatsUtil, but
 * only while the user is signed in to the social platform. Saving happens at once and calls back
 * before returning. Loading waits kOpenDelay seconds on a coroutine started on AppStateController,
 * then checks sign-in and the file. Every failure on load reports false with an empty Data.
 */
using UnityEngine;

public class PlayerStatsFakeCloudStorage : PlayerStatsStorage
{
    private const float kOpenDelay = 2.5f;
    private const float kLoadDelay = 2.5f;
    private const string kFilename = "fake-cloud-properties";

    public PlayerStatsFakeCloudStorage()
    {
        
    }

    /// <summary>
    /// The callback runs once: false when the user is signed out or writing throws, and true after
    /// a successful write.
    /// </summary>
    public void SaveAsync(PlayerStats.Data data, System.Action<bool> callback)
    {
        try {
            if (SocialUtils.Instance.IsUserAuthenticatedInSocialPlatform()) {
                PlayerStatsUtil.SerializeToFile( data, kFilename );
            } else {
                callback( false );
                return;
            }
        }
        catch (System.Exception) {
            callback( false );
            return;
        }
        callback( true );
    }

    public void LoadAsync(System.Action<bool, PlayerStats.Data> callback)
    {
        // Sign-in is checked after the 2.5-second wait, not when the load is requested.
        AppStateController.Instance.StartCoroutine( CoroutineUtil.WaitForSecondsAndRun( kOpenDelay, 
            () => {
                if (!SocialUtils.Instance.IsUserAuthenticatedInSocialPlatform()) {
                    callback( false, new PlayerStats.Data() );
                } else if (PlayerStatsUtil.SaveFileExists( kFilename ))
                {
                    PlayerStats.Data data;
                    try {
                        data = PlayerStatsUtil.DeserializeFromFile( kFilename );
                    }
                    catch (System.Exception) {
                        callback( false, new PlayerStats.Data() );
                        return;
                    }
                    callback( true, data );
                }
                else {
                    Debug.Log( "[SaveGame][FakeCloud] Savegame does not exist yet" );
                    callback( false, new PlayerStats.Data() );
                }
            } ) );
    }
}
