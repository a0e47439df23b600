// Stand-in for Google Play Games cloud saves: each saved game is a data file plus a small
// metadata file (played time, description) under Application.persistentDataPath/cloud/.
// Requests succeed only for a signed-in player. A conflicting, unmerged version of a game
// exists only when a test puts one there with PutUnmergedVersion().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

namespace GooglePlayGames
{
    public class StandInCloud : ISavedGameClient
    {
        private class Metadata : ISavedGameMetadata
        {
            public bool IsOpen { get; set; }
            public string Filename { get; set; }
            public string Description { get; set; }
            public TimeSpan TotalTimePlayed { get; set; }
        }

        private class Version
        {
            public Metadata Metadata;
            public byte[] Data;
        }

        private class Resolver : IConflictResolver
        {
            public Action<ISavedGameMetadata> Choose;

            public void ChooseMetadata(ISavedGameMetadata chosenMetadata)
            {
                Choose(chosenMetadata);
            }
        }

        private static readonly Dictionary<string, Version> s_Unmerged = new Dictionary<string, Version>();

        // For tests only: a second version of the saved game, waiting to be merged at the next open.
        public static void PutUnmergedVersion(string filename, byte[] data, TimeSpan playedTime)
        {
            Metadata metadata = new Metadata { Filename = filename, Description = "Unmerged version", TotalTimePlayed = playedTime };
            s_Unmerged[filename] = new Version { Metadata = metadata, Data = data };
        }

        public static void Reset()
        {
            s_Unmerged.Clear();
        }

        /// <summary>
        /// The data source argument is ignored and local files are always read, while the plugin
        /// reads its cache or the network as asked.
        /// </summary>
        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            if (!Social.localUser.authenticated)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }

            Version unmerged;
            if (!s_Unmerged.TryGetValue(filename, out unmerged))
            {
                completedCallback(SavedGameRequestStatus.Success, Open(filename));
                return;
            }

            Metadata original = ReadMetadata(filename);
            byte[] originalData = ReadData(filename);

            Resolver resolver = new Resolver();
            resolver.Choose = (chosen) =>
            {
                s_Unmerged.Remove(filename);
                if (chosen == unmerged.Metadata)
                {
                    Write(filename, unmerged.Data, unmerged.Metadata.TotalTimePlayed, unmerged.Metadata.Description);
                }
                completedCallback(SavedGameRequestStatus.Success, Open(filename));
            };

            conflictCallback(resolver, original, prefetchDataOnConflict ? originalData : null,
                unmerged.Metadata, prefetchDataOnConflict ? unmerged.Data : null);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (!Social.localUser.authenticated)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (!metadata.IsOpen)
            {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
                return;
            }

            // A game never written has no data yet.
            completedCallback(SavedGameRequestStatus.Success, ReadData(metadata.Filename));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!Social.localUser.authenticated)
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (!metadata.IsOpen)
            {
                callback(SavedGameRequestStatus.BadInputError, null);
                return;
            }

            TimeSpan playedTime = updateForMetadata.UpdatedPlayedTime ?? metadata.TotalTimePlayed;
            string description = updateForMetadata.UpdatedDescription ?? metadata.Description;
            Write(metadata.Filename, updatedBinaryData, playedTime, description);

            // A committed game is closed; the next change opens it again.
            ((Metadata)metadata).IsOpen = false;
            callback(SavedGameRequestStatus.Success, ReadMetadata(metadata.Filename));
        }

        private static Metadata Open(string filename)
        {
            Metadata metadata = ReadMetadata(filename);
            metadata.IsOpen = true;
            return metadata;
        }

        private static string DataPath(string filename)
        {
            return Path.Combine(Application.persistentDataPath, "cloud", filename + ".dat");
        }

        private static string MetadataPath(string filename)
        {
            return Path.Combine(Application.persistentDataPath, "cloud", filename + ".meta");
        }

        private static byte[] ReadData(string filename)
        {
            string path = DataPath(filename);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        // The metadata file holds the played time in seconds on its first line and the description on the second.
        private static Metadata ReadMetadata(string filename)
        {
            Metadata metadata = new Metadata { Filename = filename, Description = string.Empty, TotalTimePlayed = TimeSpan.Zero };
            string path = MetadataPath(filename);
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);
                metadata.TotalTimePlayed = TimeSpan.FromSeconds(double.Parse(lines[0], CultureInfo.InvariantCulture));
                metadata.Description = lines.Length > 1 ? lines[1] : string.Empty;
            }
            return metadata;
        }

        private static void Write(string filename, byte[] data, TimeSpan playedTime, string description)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DataPath(filename)));
            File.WriteAllBytes(DataPath(filename), data);
            File.WriteAllLines(MetadataPath(filename), new string[]
            {
                playedTime.TotalSeconds.ToString(CultureInfo.InvariantCulture),
                description
            });
        }
    }
}
