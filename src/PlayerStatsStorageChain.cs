/*
 * Combines several storages into one that saves to, and loads from, each of them in the order they
 * were added. The storages sit in a singly linked list and are visited one at a time. The next
 * storage starts only from the previous one's callback, so two storages never run at the same
 * time. The merged save result is true if any storage succeeded, and loading keeps the best
 * snapshot according to PlayerStatsUtil.CompareData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerStatsStorageChain : PlayerStatsStorage
{
    private class StorageItem
    {
        public PlayerStatsStorage storage = null;
        public StorageItem next = null;

        public StorageItem(PlayerStatsStorage storage)
        {
            this.storage = storage;
        }
    }

    StorageItem m_Head = null;
    StorageItem m_Tail = null;

    public PlayerStatsStorageChain()
    {
    }

    /// <summary>
    /// Appends at the tail, so visit order equals Add order, and a storage added twice is visited
    /// twice.
    /// </summary>
    public void Add(PlayerStatsStorage storage)
    {
        if (m_Head == null)
        {
            m_Head = new StorageItem(storage);
            m_Tail = m_Head;
        }
        else
        {
            m_Tail.next = new StorageItem(storage);
            m_Tail = m_Tail.next;
        }
    }

    public void SaveAsync(PlayerStats.Data data, System.Action<bool> callback)
    {
        SaveAsync(data, m_Head, new List<bool>(), (results) =>
        {
            var result = MergeResults(results);
            callback(result);
        });
    }

    public void LoadAsync(Action<bool, PlayerStats.Data> callback)
    {
        LoadAsync(m_Head, new List<Pair<bool, PlayerStats.Data>>(), (results) =>
        {
            int successfulFilesCount = 0;
            foreach (var item in results)
            {
                if (item.First)
                    successfulFilesCount++;
            }

            Debug.Log(string.Format("[SaveGame] Found {0} saved games", successfulFilesCount));

            int index = 0;
            foreach (var item in results)
            {
                if (item.First)
                    Debug.Log(string.Format("[SaveGame] #{0} played time - {1}", index++, CommonUtils.formatTime(item.Second.m_PlayedTime)));
            }

            var result = MergeResults(results);
            if (result.First)
                Debug.Log(string.Format("[SaveGame] Chose the one with played time {0}", CommonUtils.formatTime(result.Second.m_PlayedTime)));
            callback(result.First, result.Second);
        });
    }

    /// <summary>
    /// Reports true only when the best stored snapshot beats currentData, so an equal snapshot
    /// gives false. Whenever the load succeeds, the loaded data is passed along.
    /// </summary>
    public void ContainsBetterData(PlayerStats.Data currentData, System.Action<bool, PlayerStats.Data> callback)
    {
        LoadAsync((result, data) =>
        {
            if (result)
                callback(PlayerStatsUtil.CompareData(data, currentData), data);
            else
                callback(false, new PlayerStats.Data());
        });
    }

    /// <summary>
    /// Walks the list through callbacks, one result per storage, in list order. An empty chain
    /// calls back at once with an empty list.
    /// </summary>
    void SaveAsync(PlayerStats.Data data, StorageItem storageItem, System.Collections.Generic.List<bool> results, System.Action<List<bool>> callback)
    {
        if (storageItem != null)
        {
            storageItem.storage.SaveAsync(data,
                (result) =>
                {
                    results.Add(result);
                    SaveAsync(data, storageItem.next, results, callback);
                });
        }
        else
        {
            callback(results);
        }
    }

    void LoadAsync(StorageItem storageItem, List<Pair<bool, PlayerStats.Data>> results, Action<List<Pair<bool, PlayerStats.Data>>> callback)
    {
        if (storageItem != null)
        {
            storageItem.storage.LoadAsync((result, data) =>
            {
                results.Add(new Pair<bool, PlayerStats.Data>(result, data));
                LoadAsync(storageItem.next, results, callback);
            });
        }
        else
        {
            callback(results);
        }
    }

    /// <summary>
    /// An empty list, or one with only failures, gives false.
    /// </summary>
    bool MergeResults(System.Collections.Generic.List<bool> results)
    {
        foreach (var result in results)
        {
            if (result)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only successful loads compete, and a later one replaces the best only when it is strictly
    /// better, so ties keep the earlier storage. For example, (age 2, 500 s) followed by (age 2,
    /// 900 s) picks the second. If nothing succeeded, the result is false with an empty Data.
    /// </summary>
    Pair<bool, PlayerStats.Data> MergeResults(List<Pair<bool, PlayerStats.Data>> results)
    {
        Pair<bool, PlayerStats.Data> res = null;

        foreach (var item in results)
        {
            if (item.First)
            {
                if (res == null || PlayerStatsUtil.CompareData(item.Second, res.Second))
                {
                    res = item;
                }
            }
        }

        return res != null ? res : new Pair<bool, PlayerStats.Data>(false, new PlayerStats.Data());
    }
}
