/*
 * Interface for saving and loading PlayerStats.Data, with results passed to callbacks.
 */
using System;

public interface PlayerStatsStorage
{
    void SaveAsync(PlayerStats.Data data, Action<bool> callback);
    void LoadAsync(Action<bool, PlayerStats.Data> callback);
}
