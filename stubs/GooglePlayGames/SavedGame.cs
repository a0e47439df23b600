// Stand-in for the Google Play Games saved-games API types: the data source, the request
// status, the saved game's metadata, its update and builder, and the conflict resolution hooks.
using System;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Only three statuses here; the plugin's enum also reports timeout and internal errors.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        Success,
        AuthenticationError,
        BadInputError
    }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
        string Description { get; }
        TimeSpan TotalTimePlayed { get; }
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
        ISavedGameMetadata unmerged, byte[] unmergedData);

    /// <summary>
    /// Only the three calls the game makes; the plugin's client also fetches, deletes and shows a
    /// save picker.
    /// </summary>
    public interface ISavedGameClient
    {
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public class SavedGameMetadataUpdate
    {
        public string UpdatedDescription { get; private set; }
        public TimeSpan? UpdatedPlayedTime { get; private set; }

        private SavedGameMetadataUpdate(Builder builder)
        {
            UpdatedDescription = builder.m_Description;
            UpdatedPlayedTime = builder.m_PlayedTime;
        }

        public class Builder
        {
            internal string m_Description;
            internal TimeSpan? m_PlayedTime;

            public Builder WithUpdatedDescription(string description)
            {
                m_Description = description;
                return this;
            }

            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
            {
                m_PlayedTime = newPlayedTime;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate(this);
            }
        }
    }
}
