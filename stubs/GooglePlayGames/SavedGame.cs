// Stand-in for the Google Play Games plugin for Unity: the saved-game API, served from snapshots the host or a test adds.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime
    }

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
    }

    public interface ISavedGameClient
    {
        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }

    // The local client: snapshots live in memory (name -> bytes); callbacks are answered at once.
    internal sealed class LocalSavedGameClient : ISavedGameClient
    {
        sealed class Metadata : ISavedGameMetadata
        {
            public bool IsOpen { get; set; }
            public string Filename { get; set; }
        }

        internal static readonly Dictionary<string, byte[]> Snapshots = new Dictionary<string, byte[]>();

        readonly Func<bool> isAuthenticated;

        internal LocalSavedGameClient(Func<bool> isAuthenticated)
        {
            this.isAuthenticated = isAuthenticated;
        }

        /// <summary>
        /// The data source is ignored and every stored snapshot is listed.
        /// </summary>
        public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
        {
            if (!isAuthenticated())
            {
                callback(SavedGameRequestStatus.AuthenticationError, new List<ISavedGameMetadata>());
                return;
            }
            callback(SavedGameRequestStatus.Success,
                Snapshots.Keys.Select(name => (ISavedGameMetadata)new Metadata { Filename = name }).ToList());
        }

        /// <summary>
        /// The source and conflict strategy are ignored: only one copy exists per name, so there is
        /// never a conflict to resolve.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!isAuthenticated())
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (string.IsNullOrEmpty(filename))
            {
                callback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            if (!Snapshots.ContainsKey(filename))
            {
                Snapshots[filename] = new byte[0];
            }
            callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename, IsOpen = true });
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            byte[] data;
            if (!isAuthenticated())
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
            }
            else if (metadata == null || !metadata.IsOpen || !Snapshots.TryGetValue(metadata.Filename, out data))
            {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
            }
            else
            {
                // A copy of the stored bytes is handed out, so a caller that changes the array
                // leaves the snapshot as it was.
                completedCallback(SavedGameRequestStatus.Success, (byte[])data.Clone());
            }
        }
    }
}
