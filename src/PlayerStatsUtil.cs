/*
 * Serializes player stats with BinaryFormatter to byte arrays or to files under
 * Application.persistentDataPath, and decides which of two snapshots is better. Each payload is
 * the Data object followed by its ExtraData as a second object in the same stream, and the readers
 * treat that second object as optional. Each serialize and deserialize method calls SetupEnv
 * first, then logs and rethrows any failure.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

public class PlayerStatsUtil
{
    public PlayerStatsUtil()
    {
    }

    /// <summary>
    /// A process-wide flag, so the environment variable is set only once.
    /// </summary>
    private static bool envSet = false;

    public static byte[] SerializeToByteArray(PlayerStats.Data data)
    {
        SetupEnv();

        try
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, data);
                formatter.Serialize(memoryStream, data.m_ExtraData);

                return memoryStream.ToArray();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("[SaveGame] PlayerStatsUtil: Failed to serialize data to byte[] - " + e.Message + "\n" + e.StackTrace);
            throw e;
        }
    }

    public static PlayerStats.Data DeserializeFromByteArray(byte[] dataArr)
    {
        SetupEnv();

        try
        {
            using (var memStream = new MemoryStream(dataArr))
            {
                var binForm = new BinaryFormatter();
                var data = (PlayerStats.Data)binForm.Deserialize(memStream);
                // If the ExtraData part is absent or unreadable, the error is ignored and Data
                // keeps its own ExtraData. An ExtraData whose m_Initialized is false is discarded
                // as well.
                try
                {
                    var extraData = (PlayerStats.ExtraData)binForm.Deserialize(memStream);
                    if (extraData.m_Initialized)
                    {
                        data.m_ExtraData = extraData;
                    }
                }
                catch (Exception e)
                { }
                return data;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("[SaveGame] PlayerStatsUtil: Failed to deserialize data from byte[] - " + e.Message + "\n" + e.StackTrace);
            throw e;
        }
    }

    public static void SerializeToFile(PlayerStats.Data data, string filename)
    {
        SetupEnv();

        try
        {
            string persistentDataPath = Application.persistentDataPath;
            string path = persistentDataPath + "/" + filename + ".bin";
            // Writing to the .tmp file first means a failed serialization leaves the existing .bin
            // untouched. Only a complete write replaces it.
            string tmpPath = persistentDataPath + "/" + filename + ".tmp";

            using (Stream stream = File.Create(tmpPath))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, data);
                formatter.Serialize(stream, data.m_ExtraData);
            }

            // The old file is deleted first because File.Move throws when the destination already
            // exists.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(tmpPath, path);
        }
        catch (System.Exception e)
        {
            Debug.LogError("[SaveGame] PlayerStatsUtil: Failed to serialize data to file - " + e.Message + "\n" + e.StackTrace);
            throw e;
        }
    }

    public static PlayerStats.Data DeserializeFromFile(string filename)
    {
        SetupEnv();

        try
        {
            string path = Application.persistentDataPath + "/" + filename + ".bin";

            using (Stream stream = File.Open(path, FileMode.Open))
            {
                var binForm = new BinaryFormatter();
                var data = (PlayerStats.Data)binForm.Deserialize(stream);
                // This handles the optional ExtraData the same way as DeserializeFromByteArray.
                try
                {
                    var extraData = (PlayerStats.ExtraData)binForm.Deserialize(stream);
                    if (extraData.m_Initialized)
                    {
                        data.m_ExtraData = extraData;
                    }
                }
                catch (Exception e)
                { }
                return data;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("[SaveGame] PlayerStatsUtil: Failed to deserialize data from file - " + e.Message + "\n" + e.StackTrace);
            throw e;
        }
    }

    public static bool SaveFileExists(string filename)
    {
        string path = Application.persistentDataPath + "/" + filename + ".bin";
        return File.Exists(path);
    }

    /// <summary>
    /// Returns true only when dataA is strictly better: a higher age wins, and equal ages fall back
    /// to more played time. For example, equal ages with 700 and 400 seconds give true, while
    /// swapped arguments or equal times give false.
    /// </summary>
    public static bool CompareData(PlayerStats.Data dataA, PlayerStats.Data dataB)
    {
        return getAge(dataA) > getAge(dataB) ||
            getAge(dataA) == getAge(dataB) && dataA.m_PlayedTime > dataB.m_PlayedTime;
    }

    /// <summary>
    /// If ExtraData is initialized, the larger of the two age ids counts, so ids 2 and 4 give 4.
    /// Otherwise only Data's own age counts.
    /// </summary>
    static int getAge(PlayerStats.Data data)
    {
        return data.m_ExtraData.m_Initialized
            ? Math.Max((int)data.m_AgeId, (int)data.m_ExtraData.m_AgeId)
            : (int)data.m_AgeId;
    }

    static void SetupEnv()
    {
        if (!envSet)
        {
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
            envSet = true;
        }
    }
}
