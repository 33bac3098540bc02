// Stand-in for the Google Play Games plugin: no games service and no signed-in player. Sign-in
// answers false, achievements fail, and the saved-game client answers that nobody is signed in.
using System;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy { UseLongestPlaytime, UseOriginal, UseUnmerged }
    public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }

    public interface ISavedGameMetadata { }

    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            /// <summary>
            /// The builder here has no setters, so every update is empty; the plugin's builder can
            /// set the description, played time and cover image.
            /// </summary>
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, GooglePlayGames.BasicApi.DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;
    using GooglePlayGames.BasicApi.SavedGame;

    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        /// <summary>
        /// Here Activate only returns the shared instance; in the plugin it also makes Play Games
        /// the active Social platform.
        /// </summary>
        public static PlayGamesPlatform Activate() { return Instance; }

        public ISavedGameClient SavedGame { get; } = new NoPlayerSavedGameClient();

        public void Authenticate(Action<bool> callback) { callback(false); }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }

        private class NoPlayerSavedGameClient : ISavedGameClient
        {
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
            }
        }
    }
}
