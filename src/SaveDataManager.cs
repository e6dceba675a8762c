/*
 * Keeps player progress in SaveData and moves it between disk, Google Play Games snapshots and a
 * web service. Save writes locally through FilesystemDataManager. Then, if a Facebook or Play
 * Games id is online, it queues an upload through WebSaveApi on
 * GameController.PendingAsyncOperations. FilesystemDataManager reads and writes SaveData.dat with
 * asynchronous streams. ParseSaveData turns the bytes, zlib-compressed or plain XML, into a
 * SaveData, upgrades its version and resets the web-side markers. PlayDataManager loads every
 * cloud snapshot in turn and folds each into one fresh SaveData with MergeWith, which keeps the
 * higher of each value and compares changeCount with changeCountWeb to mark levels for upload.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Libs.ZLib;
using System.IO;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

/// <summary>
/// Stored with XmlSerializer by WriteSaveData and read back by ParseSaveData, so the public fields
/// and nested types here make up the file format.
/// </summary>
[Serializable]
public class SaveData {
	
	public string fileName;

	public string facebookId;
	public string googlePlayId;

	/// <summary>
	/// MergeWith keeps the larger of the two play times.
	/// </summary>
	public double playTime;

	/// <summary>
	/// New saves get LatestSaveVersion; loaded ones are stepped up to it by UpgradeAfterLoad.
	/// </summary>
	public int saveVersion;
	
	public List<LevelData> Levels = new List<LevelData>();
	public List<Statistic> Statistics = new List<Statistic>();
	public List<Achievement> Achievements = new List<Achievement>();

	public string lastPlayedLevel = string.Empty;
	/// <summary>
	/// DateTime.MinValue means no limit yet, so any later value from another save wins in
	/// MergeWith.
	/// </summary>
	public DateTime extraTimeLimit = DateTime.MinValue;
	public List<DateTime> watchedAdTimes = new List<DateTime>();

	/// <summary>
	/// XmlSerializer calls this before filling fields from the XML, so a field the XML lacks keeps
	/// the value set by the other constructor.
	/// </summary>
	public SaveData(): this(false) {}

	public SaveData(bool assignIds) {
		// The name is "Save" plus the local time formatted yyyyMMddHHmmss, so two saves made
		// within the same second get the same name.
		fileName = "Save" + DateTime.Now.ToString("yyyyMMddHHmmss");
		saveVersion = LatestSaveVersion;
		// Ids are copied only for social APIs whose state is Online; otherwise they stay null.
		if (assignIds) {
			if (GameController.GlobalData.facebookState == GameController.SocialApiState.Online) {
				facebookId = GameController.GlobalData.GetFacebookId();
			}
			if (GameController.GlobalData.playGamesState == GameController.SocialApiState.Online) {
				googlePlayId = GameController.GlobalData.GetPlayGamesId();
			}
		}
	}
	
	/// <summary>
	/// Linear search by name. An existing entry gains amount and its new total is returned, e.g.
	/// count 5 plus 3 returns 8. An unknown name is added with count equal to amount.
	/// </summary>
	public long IncrementStatistic(string name, long amount) {
		foreach (var stat in Statistics) {
			if (stat.name == name) {
				stat.count += amount;
				return stat.count;
			}
		}
		var newStat = new Statistic();
		newStat.name = name;
		newStat.count = amount;
		Statistics.Add(newStat);
		return newStat.count;
	}
	/// <summary>
	/// Same search as IncrementStatistic, but overwrites the count instead of adding to it.
	/// </summary>
	public long RefreshStatistic(string name, long amount) {
		foreach (var stat in Statistics) {
			if (stat.name == name) {
				stat.count = amount;
				return stat.count;
			}
		}
		var newStat = new Statistic();
		newStat.name = name;
		newStat.count = amount;
		Statistics.Add(newStat);
		return newStat.count;
	}
	
	/// <summary>
	/// Replaces the whole record whose levelName matches, otherwise appends, so a level added only
	/// through here keeps a single record.
	/// </summary>
	public void UpdateLevelRecord(LevelData levelData) {
		for (int i = 0; i < Levels.Count; ++i) {
			if (Levels[i].levelName == levelData.levelName) {
				Levels[i] = levelData;
				return;
			}
		}
		Levels.Add(levelData);
	}
	
	/// <summary>
	/// The first match wins; with no level of that name the out value is null and false is
	/// returned.
	/// </summary>
	internal bool GetLevelData (string levelName, out LevelData levelData) {
		levelData = Levels.FirstOrDefault(l => l.levelName == levelName);
		return levelData != null;
	}

	/// <summary>
	/// Writes to disk first. The callback gets Failed if that write fails; otherwise it gets the
	/// upload result when an online id exists, or the local result when none does.
	/// </summary>
	internal void Save(Action<SaveDataManager.OperationResult> callback) {
		Debug.Log("WriteSaveData begin");
		SaveDataManager.GetLocalManager().WriteSaveData(this, result => {
			Debug.Log("WriteSaveData completed");

			if (result == SaveDataManager.OperationResult.Failed) {
				callback(SaveDataManager.OperationResult.Failed);
				return;
			} 
				
			string fbId = null;
			string gpId = null;
			if (GameController.GlobalData.facebookState == GameController.SocialApiState.Online) {
				fbId = GameController.GlobalData.GetFacebookId();
			}
			if (GameController.GlobalData.playGamesState == GameController.SocialApiState.Online) {
				gpId = GameController.GlobalData.GetPlayGamesId();
			}
			if (!string.IsNullOrEmpty(fbId) || !string.IsNullOrEmpty(gpId)) {
				// Both branches go through GameController.PendingAsyncOperations instead of
				// calling back inside the write-completion callback, so callback runs when that
				// queue is processed.
				GameController.PendingAsyncOperations.Enqueue(() => {
					WebSaveApi api = new WebSaveApi();
					// The upload result replaces the local one, so a good local write followed by
					// a failed upload reports the upload's outcome.
					api.UpdateSaveData(fbId, gpId, this, uploadResult => {
						callback(uploadResult);
					});
				});
			} else {
				GameController.PendingAsyncOperations.Enqueue(() => {
					callback(result);
				});
			}
		});
	}

	/// <summary>
	/// Target version for UpgradeAfterLoad; raising it needs a matching upgrade step there.
	/// </summary>
	private const int LatestSaveVersion = 2;

	/// <summary>
	/// One record per level name; MergeWith compares changeCount with changeCountWeb to decide
	/// whether this level must be uploaded.
	/// </summary>
	[Serializable]
	public class LevelData {
		public string levelName;
		public bool hasGoldStar;
		public int bestScore;
		public int stars;
		public int starsGold;
		public int changeCount;

		/// <summary>
		/// Holds the web side's change count during MergeWith; ParseSaveData sets it to -1 after
		/// every load.
		/// </summary>
		[NonSerialized]
		public int changeCountWeb;

		public LevelData(string levelName) {
			this.levelName = levelName;
		}

		public LevelData() {
		}
	}

	[Serializable]
	public class Statistic {
		public string name;
		/// <summary>
		/// Web-side count copied in by MergeWith; ParseSaveData resets it to -1 after load.
		/// </summary>
		public long countWeb;
		public long count;
	}

	[Serializable]
	public class Achievement {
		public string name;
		/// <summary>
		/// Cleared by ParseSaveData after load and OR-ed with the web value in MergeWith.
		/// </summary>
		public bool seenInWeb;
		/// <summary>
		/// Defaults to the UTC time the object is created, which GiveAchievement relies on as the
		/// unlock time.
		/// </summary>
		public DateTime unlockDate = DateTime.UtcNow;
	}

	// Returns true if save data was changed
	internal bool UpgradeAfterLoad() {
		// Steps run in order, so a version 0 save passes through both. For example, a level with
		// hasGoldStar and stars 3 gets starsGold 3, the version ends at 2 and true is returned. A
		// version 2 save comes back untouched with false.
		var upgraded = false;

		if (saveVersion == 0) {
			// Version 0 to 1
			foreach (var levelData in Levels) {
				if (levelData.hasGoldStar) {
					levelData.starsGold = levelData.stars;
				}
			}

			saveVersion = 1;
			upgraded = true;
		}

		// This step only raises the version number.
		if (saveVersion == 1) {
			// Version 1 to 2
			saveVersion = 2;
			upgraded = true;
		}

		return upgraded;
	}

	// Returns true if we changed anything in this
	// e.g. since we got new records online
	internal bool MergeWith(SaveData webSaveData) {
		// Ids and lastPlayedLevel are taken only where the local one is empty, while
		// extraTimeLimit and playTime take the later or larger value. needsSave turns true for any
		// change here, or for any local data the web copy lacks.
		var needsSave = false;

		if (string.IsNullOrEmpty(this.facebookId) && !string.IsNullOrEmpty(webSaveData.facebookId)) {
			this.facebookId = webSaveData.facebookId;
			needsSave = true;
		}

		if (string.IsNullOrEmpty(this.googlePlayId) && !string.IsNullOrEmpty(webSaveData.googlePlayId)) {
			this.googlePlayId = webSaveData.googlePlayId;
			needsSave = true;
		}

		if (string.IsNullOrEmpty(this.lastPlayedLevel) && !string.IsNullOrEmpty(webSaveData.lastPlayedLevel)) {
			this.lastPlayedLevel = webSaveData.lastPlayedLevel;
			needsSave = true;
		}

		if (this.extraTimeLimit < webSaveData.extraTimeLimit) {
			this.extraTimeLimit = webSaveData.extraTimeLimit;
			needsSave = true;
		}

		if (webSaveData.playTime > this.playTime) {
			this.playTime = webSaveData.playTime;
			needsSave = true;
		}

		// Merge Levels

		var levels = Levels.ToDictionary(l => l.levelName);
		// levels starts as every local level keyed by name; matched ones are removed, so what
		// remains is local-only. ToDictionary throws on a duplicate key, so Levels needs unique
		// names.
		foreach (var webLevel in webSaveData.Levels) {
			LevelData localLevel;
			if (levels.TryGetValue(webLevel.levelName, out localLevel)) {
				// We don't need to bother merging these levels
				levels.Remove(webLevel.levelName);

				// For each field, a higher web value is copied in and needs a save, while a higher
				// local value marks the level for upload instead. Differing change counts also
				// mark it for upload.
				bool levelNeedsUpload = false;

				// Record highest score
				if (localLevel.bestScore < webLevel.bestScore) {
					localLevel.bestScore = webLevel.bestScore;
					needsSave = true;
				} else if (localLevel.bestScore > webLevel.bestScore) {
					levelNeedsUpload = true;
				}

				// Unlock gold star if has one
				if (webLevel.hasGoldStar && !localLevel.hasGoldStar) {
					localLevel.hasGoldStar = webLevel.hasGoldStar;
					needsSave = true;
				} else if (!webLevel.hasGoldStar && localLevel.hasGoldStar) {
					levelNeedsUpload = true;
				}

				// Update stars to highest count
				if (localLevel.stars < webLevel.stars) {
					localLevel.stars = webLevel.stars;
					needsSave = true;
				} else if (localLevel.stars > webLevel.stars) {
					levelNeedsUpload = true;
				}

				if (localLevel.starsGold < webLevel.starsGold) {
					localLevel.starsGold = webLevel.starsGold;
					needsSave = true;
				} else if (localLevel.starsGold > webLevel.starsGold) {
					levelNeedsUpload = true;
				}

				// Record web change count
				localLevel.changeCountWeb = webLevel.changeCountWeb;

				// When the web record came from ParseSaveData its changeCountWeb is -1, so any
				// local changeCount of 0 or more compares unequal here and the level is uploaded.
				if (localLevel.changeCount != localLevel.changeCountWeb) {
					// The level data has diverged in the web than local
					// This can happen if we merge in one direction first
					// i.e. local - > web merge happens first.
					levelNeedsUpload = true;
				}

				// Worked example: changeCount 2 with changeCountWeb 5 becomes max(2, 6) = 6, and
				// changeCount 7 stays 7.
				if (levelNeedsUpload) {
					// Make sure we update the change count
					// and also make sure it has a different 
					// number than the web version
					// to force us to merge again next time
					// so there's no data loss
					localLevel.changeCount = Mathf.Max(localLevel.changeCount, 
					                                   localLevel.changeCountWeb + 1);
					needsSave = true;
				} else {
					// The web and local version are both the same
					// i.e. they are up to date with each other
					// but the web one is newer so we should use it
					localLevel.changeCount = webLevel.changeCount;
				}
			} else {
				// A web-only level is added as the same object, not a copy.
				Levels.Add(webLevel);
				needsSave = true;
			}
		}

		if (levels.Count > 0) {
			// There are remaining levels left over in
			// the local copy, which indicates they need
			// to be uploaded to web
			needsSave = true;
		}

		// Merge Statistics

		var stats = Statistics.ToDictionary(l => l.name);
		// Statistics merge like levels but compare only the count: the higher count wins, and a
		// count that differs from the copied countWeb only asks for a save.
		foreach (var webStat in webSaveData.Statistics) {
			Statistic localStat;
			if (stats.TryGetValue(webStat.name, out localStat)) {
				// We don't need to bother merging these statistics
				stats.Remove(webStat.name);

				// Record highest value
				if (localStat.count < webStat.count) {
					localStat.count = webStat.count;
					needsSave = true;
				}

				localStat.countWeb = webStat.countWeb;
				if (localStat.count != localStat.countWeb) {
					needsSave = true;
				}
			} else {
				Statistics.Add(webStat);
				needsSave = true;
			}
		}

		if (stats.Count > 0) {
			// There are remaining statistics left over in
			// the local copy, which indicates they need
			// to be uploaded to web
			needsSave = true;
		}

		// Merge Achievements

		var achievements = Achievements.ToDictionary(l => l.name);
		// Achievements keep the later unlockDate and OR the seenInWeb flags; a date change on its
		// own does not set needsSave.
		foreach (var webAchievement in webSaveData.Achievements) {
			Achievement localAchievement;
			if (achievements.TryGetValue(webAchievement.name, out localAchievement)) {
				// We don't need to bother merging these achievements
				achievements.Remove(webAchievement.name);

				// Record highest value
				if (localAchievement.unlockDate < webAchievement.unlockDate) {
					localAchievement.unlockDate = webAchievement.unlockDate;
				}

				if (localAchievement.seenInWeb != webAchievement.seenInWeb) {
					localAchievement.seenInWeb |= webAchievement.seenInWeb;
					needsSave = true;
				}
			} else {
				Achievements.Add(webAchievement);
				needsSave = true;
			}
		}

		if (achievements.Count > 0) {
			// There are remaining achievements left over in
			// the local copy, which indicates they need
			// to be uploaded to web
			needsSave = true;
		}


		return needsSave;
	}

	/// <summary>
	/// Adds the achievement and queues its popup only the first time a name is given; repeats do
	/// nothing.
	/// </summary>
	internal void GiveAchievement (string achievement) {
		if (!Achievements.Any(a => a.name == achievement)) {
			Achievements.Add(new Achievement { name = achievement });
			GameController._instance.QueueAchievementPopup(achievement);
		}
	}
}

/// <summary>
/// Base for the save sources; each reports through a callback with an OperationResult and, for
/// loads, the SaveData or null.
/// </summary>
public abstract class SaveDataManager {
	public enum OperationResult {
		Succeeded,
		NothingToLoad,
		Cancel,
		Failed
	}
	
	public abstract void LoadSave(Action<OperationResult, SaveData> callback);

	protected SaveDataManager() {}

	/// <summary>
	/// Always a FilesystemDataManager, returned as DummyDataManager so callers can reach
	/// WriteSaveData.
	/// </summary>
	public static DummyDataManager GetLocalManager() {
		return new FilesystemDataManager();
	}

	/// <summary>
	/// When the signed-in Play Games id equals Settings.LastLoadedPlayID, a FakeManager returns a
	/// fresh SaveData instead of fetching the snapshots again.
	/// </summary>
	public static SaveDataManager GetPlayManager() {
		// avoid downloading the save we've already loaded
		if (GameController.GlobalData.GetPlayGamesId() == Settings.LastLoadedPlayID) {
			return new FakeManager();
		} else {
			return new PlayDataManager();
		}
	}

	public class FakeManager : SaveDataManager {
		public override void LoadSave(Action<OperationResult, SaveData> callback) {
			callback.Invoke (OperationResult.Succeeded, new SaveData(true));
		}
	}

	public class PlayDataManager : SaveDataManager {
		/// <summary>
		/// Counts the snapshots parsed and merged during one LoadSave; it is compared with the
		/// snapshot count to decide whether to record the Play Games id.
		/// </summary>
		int mergedSnapshots;

		public override void LoadSave(Action<OperationResult, SaveData> callback) {
			var saveClient = PlayGamesPlatform.Instance.SavedGame;
			// Lists every snapshot; any status other than Success ends the load with Failed and
			// null.
			saveClient.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, (status, list) => {
				if (status != SavedGameRequestStatus.Success) {
					callback.Invoke(OperationResult.Failed, null);
					return;
				} 

				// Snapshots are merged in list order into this fresh SaveData, not into the local
				// save.
				var mergeSave = new SaveData(true);
				LoadNextSave(list, 0, mergeSave, (r, d) => {
					// Keep track of snapshots that we loaded in. The id is recorded only when every
					// snapshot was merged, so skipped ones are fetched again next time.
					if (r != OperationResult.Failed && mergedSnapshots == list.Count) {
						Settings.LastLoadedPlayID = GameController.GlobalData.GetPlayGamesId();
					}
					
					callback.Invoke(r, d);
				});
			});
		}

		/// <summary>
		/// Loads snapshots one at a time by recursing from each load's callback, so the next starts
		/// only after the previous one finished. A failed load or unparsable data is skipped
		/// without being counted. An empty list reports Succeeded with the fresh save at once.
		/// </summary>
		void LoadNextSave  (List<ISavedGameMetadata> list, int i, SaveData save, Action<OperationResult, SaveData> callback) {
			if (i >= list.Count) {
				callback.Invoke(OperationResult.Succeeded, save);
				return;
			}

			// Post-increment: reads list[i] and passes i + 1 to the next step.
			var metadata = list[i++];
			LoadSaveData(metadata.Filename, (result, data) => {
				// on success merge in save data
				if (result == OperationResult.Succeeded) {
					var otherSave = ParseSaveData(data);
					if (otherSave != null) {
						save.MergeWith(otherSave);
						mergedSnapshots++;
					}
				}

				LoadNextSave(list, i, save, callback);
			});
		}

		/// <summary>
		/// Fails at once when not signed in. Otherwise it opens the snapshot, letting the library
		/// resolve conflicts by longest playtime, then reads its bytes. Each failure path logs and
		/// reports Failed with null.
		/// </summary>
		protected void LoadSaveData(string fileName, Action<OperationResult, byte[]> callback) {
			if (!PlayGamesPlatform.Instance.IsAuthenticated()) {
				Debug.Log ("LoadSaveData PlayGamesPlatform not authenticated");
				callback(OperationResult.Failed, null);
				return;
			}
			var saveClient = PlayGamesPlatform.Instance.SavedGame;
			saveClient.OpenWithAutomaticConflictResolution(fileName, 
			                                               DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
			                                               (status, metadata) => {
				if (status != SavedGameRequestStatus.Success) {
					Debug.Log ("LoadSaveData OpenWithAutomaticConflictResolution error " + status);
					callback (OperationResult.Failed, null);
					return;
				}

				saveClient.ReadBinaryData(metadata, (readStatus, data) => {
					if (readStatus == SavedGameRequestStatus.Success) {
						Debug.Log("LoadSaveData PlayGamesPlatform success");
						callback(OperationResult.Succeeded, data);
					} else {
						Debug.Log("ReadBinaryData PlayGamesPlatform error " + readStatus);
						callback(OperationResult.Failed, null);
					}
				});
				
			});
		}
	}

	public class FilesystemDataManager : DummyDataManager {
		/// <summary>
		/// Static, so it holds the last read or write exception from any instance.
		/// </summary>
		public static Exception lastException;

		/// <summary>
		/// A missing SaveData.dat counts as a first run and yields a fresh SaveData with Succeeded;
		/// otherwise the file is read asynchronously and parsed in the callback.
		/// </summary>
		public override void LoadSave(Action<OperationResult, SaveData> callback) {
			var fileInfo = new FileInfo(Path.Combine(Application.persistentDataPath, "SaveData.dat"));

			if (!fileInfo.Exists) {
				// New save data
				callback(SaveDataManager.OperationResult.Succeeded, new SaveData(true));
				return;
			}

			var readState = new ReadStateObject(fileInfo.FullName, (result, data) => {
				if (result != SaveDataManager.OperationResult.Succeeded) {
					callback(result, null);
				} else {
					// ParseSaveData returns null on bad data, which is reported as Failed.
					var save = this.ParseSaveData(data);
					callback(save != null ? SaveDataManager.OperationResult.Succeeded : SaveDataManager.OperationResult.Failed, save);
				}
			});
			readState.BeginReading();
		}

		public override void WriteSaveData(SaveData saveData, Action<SaveDataManager.OperationResult> callback) {
			// Builds the whole file in memory, a header byte then UTF-8 XML through zlib at best
			// compression, and writes it with one asynchronous call.
			var xs = new XmlSerializer(typeof(SaveData));
			
			byte[] contents;
			using (var ms = new MemoryStream()) {
				// 0x01 Header indicates zlib compressed XML data
				ms.WriteByte(0x01);
				using (var zs = new ZOutputStream(ms, zlibConst.Z_BEST_COMPRESSION)) {
					using (var sw = new StreamWriter(zs, Encoding.UTF8)) {
						xs.Serialize(sw, saveData);
						sw.Close();
					}
				}
				
				// Taken after the writers are disposed so the compressor's final bytes are in the
				// buffer; MemoryStream.ToArray still works after the stream is closed.
				contents = ms.ToArray();
			}
			var stateObj = new WriteStateObject(Path.Combine(Application.persistentDataPath, "SaveData.dat"), callback);
			stateObj.BeginWriting(contents);
		}

		/// <summary>
		/// Reads the file through chained BeginRead calls into a 64 KiB buffer, appending each
		/// chunk to ms until a read returns zero bytes.
		/// </summary>
		private class ReadStateObject {
			readonly string fileName;
			readonly Action<SaveDataManager.OperationResult, byte[]> callback;
			Stream stream;
			readonly MemoryStream ms = new MemoryStream();
			readonly byte[] bytes = new byte[65536];
			
			public ReadStateObject(string fileName, Action<SaveDataManager.OperationResult, byte[]> callback) {
				this.fileName = fileName;
				this.callback = callback;
			}

			/// <summary>
			/// For example, a 100,000-byte file reads 65,536, then 34,464, then 0 bytes, and the
			/// callback receives all 100,000. Only IOException and IsolatedStorageException are
			/// turned into Failed.
			/// </summary>
			void ContinueReading(IAsyncResult result) {
				try {
					int len = stream.EndRead(result);
					if (len > 0) {
						ms.Write(bytes, 0, len);
						stream.BeginRead(bytes, 0, bytes.Length, ContinueReading, this);
					} else {
						stream.Dispose();
						callback(SaveDataManager.OperationResult.Succeeded, ms.ToArray());
						ms.Dispose();
					}
				} catch (IOException ex) {
					stream.Dispose();
					lastException = ex;
					Debug.Log("Failed to load save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed, null);
				} catch (System.IO.IsolatedStorage.IsolatedStorageException ex) {
					stream.Dispose();
					lastException = ex;
					Debug.Log("Failed to load save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed, null);
				}
			}
			
			public void BeginReading() {
				try {
					// FileShare.ReadWrite lets other handles read or write the file while it is
					// open here.
					stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					stream.BeginRead(bytes, 0, bytes.Length, ContinueReading, this);
				} catch (IOException ex) {
					lastException = ex;
					Debug.Log("Failed to load save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed, null);
				} catch (System.IO.IsolatedStorage.IsolatedStorageException ex) {
					lastException = ex;
					Debug.Log("Failed to load save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed, null);
				}
			}
		}
		
		/// <summary>
		/// Writes the whole buffer with one BeginWrite; FinishWriting ends the write, closes the
		/// file and reports the result.
		/// </summary>
		private class WriteStateObject {
			readonly string fileName;
			readonly Action<SaveDataManager.OperationResult> callback;
			Stream stream;
			
			public WriteStateObject(string fileName, Action<SaveDataManager.OperationResult> callback) {
				this.fileName = fileName;
				this.callback = callback;
			}
			
			void FinishWriting(IAsyncResult result) {
				try {
					stream.EndWrite(result);
					stream.Close();
					stream.Dispose();
					callback(SaveDataManager.OperationResult.Succeeded);
				} catch (IOException ex) {
					stream.Dispose();
					lastException = ex;
					Debug.Log("Failed to write save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed);
				} catch (System.IO.IsolatedStorage.IsolatedStorageException ex) {
					stream.Dispose();
					lastException = ex;
					Debug.Log("Failed to write save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed);
				}
			}
			
			public void BeginWriting(byte[] data) {
				try {
					// FileMode.Create truncates an existing file, so a shorter save leaves no old
					// bytes behind.
					stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
					stream.BeginWrite(data, 0, data.Length, FinishWriting, this);
				} catch (IOException ex) {
					lastException = ex;
					Debug.Log("Failed to write save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed);
				} catch (System.IO.IsolatedStorage.IsolatedStorageException ex) {
					lastException = ex;
					Debug.Log("Failed to write save data: " + ex.Message);
					callback(SaveDataManager.OperationResult.Failed);
				}
			}
		}
	}

	/// <summary>
	/// Returns null on any exception, including null or empty data, bad compression or bad XML.
	/// FilesystemDataManager turns that into Failed, and PlayDataManager skips that snapshot.
	/// </summary>
	protected SaveData ParseSaveData(byte[] data) {
		SaveData saveData = null;
		try {
			XmlSerializer xs = new XmlSerializer(typeof(SaveData));

			// check if data starts with a compression header byte
			using (var ms = new MemoryStream(data, false))
			{
				// check for header: '<'(0x3C), '['(0x5B), '{'(0x7B)
				// otherwise it's compressed data which starts with a small header byte
				if (data[0] < 50) {
					// skip the first byte, just the header
					ms.ReadByte();
					// The 0x01 header that WriteSaveData writes falls below 50, so its files take
					// this zlib path.
					using (var zs = new ZInputStream(ms))
					using (var reader = new StreamReader(zs, Encoding.UTF8))
					{
						saveData = (SaveData)xs.Deserialize(reader);
					}
				} else {
					using (var reader = new StreamReader(ms, Encoding.UTF8))
					{
						saveData = (SaveData)xs.Deserialize(reader);
					}
				}
			}

			// The upgrade is applied in memory only; it reaches disk with the next write.
			saveData.UpgradeAfterLoad();

			// reset change count web value
			foreach (var levelData in saveData.Levels) {
				// When this save is the web side of MergeWith, these reset markers are what get
				// copied, so each level compares unequal to a local change count of 0 or more.
				levelData.changeCountWeb = -1;
			}

			// reset stat count web value
			foreach (var stat in saveData.Statistics) {
				stat.countWeb = -1;
			}

			// reset seen in web flag, so it's uploaded
			foreach (var achievement in saveData.Achievements) {
				achievement.seenInWeb = false;
			}
		
		} catch (Exception) {
			// Catch any IO / Zlib exceptions, just report failure
			return null;
		}
		return saveData;
	}

	/// <summary>
	/// No-op base for the local managers: loads give a fresh SaveData and writes report Succeeded
	/// without storing anything. FilesystemDataManager overrides both.
	/// </summary>
	public class DummyDataManager : SaveDataManager {
		public override void LoadSave(Action<OperationResult, SaveData> callback) {
			callback.Invoke (OperationResult.Succeeded, new SaveData(true));
		}

		public virtual void WriteSaveData(SaveData saveData, Action<OperationResult> callback) {
			callback(SaveDataManager.OperationResult.Succeeded);
		}
	}	
}
