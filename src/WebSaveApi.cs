/*
 * Synchronizes a SaveData with a remote web API over HTTP. ImportSaveData sends a GET and builds a
 * SaveData from the JSON reply, and UpdateSaveData posts only the levels, statistics and
 * achievements that changed since the last sync. Both run as coroutines on
 * GameController._instance and report through a callback, and lastError holds the latest failure
 * message. Each request carries a checksum: the uppercase hex SHA-1 of the method name, the ids,
 * the body (for POST) and Salt. The per-item web counters (changeCountWeb, countWeb, seenInWeb)
 * are set on import and after a successful upload, and the upload compares against them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class WebSaveApi
{
		public static string ApiUrl = "https://save-api.example/WebApi/webapi.php";
		/// <summary>
		/// Set from the transport error or the server's errorMessage on failure. UpdateSaveData
		/// resets it to null on success, but ImportSaveData leaves it as it was.
		/// </summary>
		public string lastError;
		/// <summary>
		/// Appended to the end of every checksum input, after the ids and, for POST, the JSON body.
		/// </summary>
		private string Salt = "SALT_PLACEHOLDER";

		public WebSaveApi ()
		{
	
		}

		public void ImportSaveData (string facebookId, string playId, Action<SaveDataManager.OperationResult, SaveData> callback)
		{
				// WebSaveApi is not a MonoBehaviour, so the coroutine runs on
				// GameController._instance. The callback fires later, once the request completes,
				// and not before this method returns.
				GameController._instance.StartCoroutine (QuerySaveData (facebookId, playId, callback));
		}

		IEnumerator QuerySaveData (string facebookId, string playId, Action<SaveDataManager.OperationResult, SaveData> callback)
		{
				// The checksum input is "GET", then each non-null id, then Salt. A null id adds
				// nothing, so a lone playId "p1" gives "GETp1" followed by Salt.
				string hashInput = "GET";

				if (facebookId != null)
					hashInput += facebookId;

				if (playId != null)
					hashInput += playId;

				hashInput += Salt;

				byte[] data;
				using (MemoryStream str = new MemoryStream ()) {
						using (StreamWriter wrt = new StreamWriter (str, Encoding.UTF8)) {
								wrt.Write (hashInput);
						}

						data = str.ToArray ();
				}


				byte[] hash;
				using (SHA1 hasher = SHA1.Create ()) {
						hasher.Initialize ();
						// A StreamWriter over Encoding.UTF8 writes the 3-byte UTF-8 byte order
						// mark first, so hashing starts at offset 3 to cover only the text itself.
						hasher.TransformFinalBlock (data, 3, data.Length - 3);
						hash = hasher.Hash;
				}

				// Each hash byte becomes two uppercase hex digits (0x0A becomes "0A"), so SHA-1's
				// 20 bytes give a 40-character string.
				string hashString = string.Concat (hash.Select (b => b.ToString ("X2")).ToArray ());

				// Setup request data
				WWW w = new WWW (string.Format (ApiUrl + "?fbId={0}&playId={1}&checksum={2}",
					           WWW.EscapeURL (facebookId), WWW.EscapeURL (playId), WWW.EscapeURL (hashString)));
		
				// Suspends the coroutine until the request finishes; nothing below runs before
				// then.
				yield return w;
		
				// Check for errors
				if (!string.IsNullOrEmpty (w.error)) {
						Debug.LogWarningFormat ("Error retrieving data: {0}", w.error);
						lastError = w.error;
						// On transport failure the callback gets Failed with a null SaveData, and
						// the coroutine ends.
						callback (SaveDataManager.OperationResult.Failed, null);
						yield break;
				}
		
				// Parse JSON
				string result = w.text;
				JSONNode jsonObject = JSON.Parse (result);

				int status = jsonObject ["status"].AsInt;

				// A negative status is the server's error signal, and its errorMessage is logged
				// and kept in lastError.
				if (status < 0) {
						Debug.LogWarningFormat ("Error reading data: {0}", jsonObject ["errorMessage"].Value);
						lastError = jsonObject ["errorMessage"].Value;
						callback (SaveDataManager.OperationResult.Failed, null);
						yield break;
				}

				var details = jsonObject ["details"].AsObject;
				var save = new SaveData ();

				JSONNode field;
				// Each field is copied only when present and not the literal text "null"; absent
				// fields keep SaveData's defaults.
				if (details.TryGetValue ("fbId", out field) && field.Value != "null")
						save.facebookId = field.Value;

				if (details.TryGetValue ("playId", out field) && field.Value != "null")
						save.googlePlayId = field.Value;

				if (details.TryGetValue ("lastPlayedLevel", out field) && field.Value != "null")
						save.lastPlayedLevel = field.Value;

				if (details.TryGetValue ("extraTimeLimit", out field) && field.Value != "null") {
						long extraTime;

						// An unparsable value falls back to 0, which DateTime.FromBinary turns
						// into DateTime.MinValue, a limit that has already passed.
						if (!long.TryParse (field.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out extraTime))
								extraTime = 0;

						save.extraTimeLimit = DateTime.FromBinary (extraTime);
				}

				if (details.TryGetValue ("playTime", out field) && field.Value != "null")
						save.playTime = double.Parse (field.Value, CultureInfo.InvariantCulture);

				if (details.TryGetValue ("levels", out field) && field.Value != "null") {
						var levels = field.AsArray;

						foreach (var level in levels) {
								var levelObject = level.AsObject;
								var levelInfo = new SaveData.LevelData ();

								if (levelObject.TryGetValue ("levelId", out field) && field.Value != "null")
										levelInfo.levelName = field.Value;
								
								if (levelObject.TryGetValue ("hasGoldStar", out field) && field.Value != "null")
										levelInfo.hasGoldStar = field.AsBool;

								if (levelObject.TryGetValue ("score", out field) && field.Value != "null")
										levelInfo.bestScore = field.AsInt;

								if (levelObject.TryGetValue ("stars", out field) && field.Value != "null")
										levelInfo.stars = field.AsInt;

								if (levelObject.TryGetValue ("starsGold", out field) && field.Value != "null")
										levelInfo.starsGold = field.AsInt;

								if (levelObject.TryGetValue ("changeCount", out field) && field.Value != "null")
										levelInfo.changeCount = levelInfo.changeCountWeb = field.AsInt;

								save.Levels.Add (levelInfo);
						}
				}

				if (details.TryGetValue ("stats", out field) && field.Value != "null") {
						var stats = field.AsArray;

						foreach (var statistic in stats) {
								var statObject = statistic.AsObject;
								var statInfo = new SaveData.Statistic ();

								if (statObject.TryGetValue ("name", out field) && field.Value != "null")
										statInfo.name = field.Value;

								if (statObject.TryGetValue ("count", out field) && field.Value != "null")
										statInfo.count = statInfo.countWeb = field.AsInt;

								save.Statistics.Add (statInfo);
						}
				}

				if (details.TryGetValue ("achievements", out field) && field.Value != "null") {
						var achieves = field.AsArray;

						foreach (var achievement in achieves) {
								var achvObject = achievement.AsObject;
								var achvInfo = new SaveData.Achievement ();

								achvInfo.name = achvObject ["name"].Value;
								// unlocked holds a DateTime.ToBinary value as text, the same
								// encoding UploadSaveData writes. seenInWeb marks the achievement
								// as already on the server, so uploads skip it.
								achvInfo.unlockDate = DateTime.FromBinary (long.Parse (achvObject ["unlocked"].Value));
								achvInfo.seenInWeb = true;

								save.Achievements.Add (achvInfo);
						}
				}

				// Reached only after every present field was read; the callback receives the fully
				// built SaveData.
				callback.Invoke (SaveDataManager.OperationResult.Succeeded, save);
		}

		public void UpdateSaveData (string fbId, string gpId, SaveData saveData, Action<SaveDataManager.OperationResult> callback)
		{
				// Runs as a coroutine on GameController._instance, like ImportSaveData; the
				// callback fires after the POST completes.
				GameController._instance.StartCoroutine (this.UploadSaveData (fbId, gpId, saveData, callback));
		}

	
		IEnumerator UploadSaveData (string fbId, string gpId, SaveData saveData, Action<SaveDataManager.OperationResult> callback)
		{
				var jsonObject = new JSONClass ();

				// Ids go into the JSON only when non-empty, while the checksum and form below test
				// only for null, so an empty id still reaches those two.
				if (!string.IsNullOrEmpty(fbId))
						jsonObject.Add ("fbId", fbId);

				if (!string.IsNullOrEmpty(gpId))
						jsonObject.Add ("playId", gpId);

				if (!string.IsNullOrEmpty (saveData.lastPlayedLevel))
						jsonObject.Add ("lastPlayedLevel", saveData.lastPlayedLevel);

				// extraTimeLimit is sent only while it has not yet passed in UTC; an expired limit
				// is left out.
				if (saveData.extraTimeLimit >= DateTime.UtcNow)
						jsonObject.Add ("extraTimeLimit", saveData.extraTimeLimit.ToBinary().ToString(CultureInfo.InvariantCulture));

				// "#0.0000" keeps four decimals and at least one integer digit: 12.3456789 becomes
				// "12.3457" and 0.5 becomes "0.5000".
				jsonObject.Add ("playTime", saveData.playTime.ToString ("#0.0000", CultureInfo.InvariantCulture));

				JSONArray levelsArray = new JSONArray ();
				foreach (var level in saveData.Levels) {
						// Only levels whose local changeCount exceeds the count last confirmed by
						// the server are sent: 6 against 5 is sent, 5 against 5 is skipped.
						if (level.changeCount <= level.changeCountWeb)
								continue;

						JSONClass levelObject = new JSONClass ();
						levelObject.Add ("levelId", level.levelName);
						levelObject.Add ("hasGoldStar", level.hasGoldStar ? "true" : "false");
						levelObject.Add ("score", level.bestScore.ToString ());
						levelObject.Add ("stars", level.stars.ToString ());
						levelObject.Add ("starsGold", level.starsGold.ToString ());
						levelObject.Add ("changeCount", level.changeCount.ToString ());

						levelsArray.Add (levelObject);
				}

				// The levels, stats and achievements arrays are always included, even when empty.
				jsonObject.Add ("levels", levelsArray);

				JSONArray statsArray = new JSONArray ();
				foreach (var stat in saveData.Statistics) {
						// Statistics follow the same rule: only counts above countWeb are sent.
						if (stat.count <= stat.countWeb)
								continue;

						JSONClass statObject = new JSONClass ();
						statObject.Add ("name", stat.name);
						statObject.Add ("count", stat.count.ToString ());

						statsArray.Add (statObject);
				}

				jsonObject.Add ("stats", statsArray);

				JSONArray achvsArray = new JSONArray ();
				foreach (var achv in saveData.Achievements) {
						// Achievements already marked seenInWeb, from import or an earlier upload,
						// are left out.
						if (achv.seenInWeb)
								continue;

						JSONClass achvObject = new JSONClass ();
						achvObject.Add ("name", achv.name);
						achvObject.Add ("unlocked", achv.unlockDate.ToBinary().ToString());

						achvsArray.Add (achvObject);
				}

				jsonObject.Add ("achievements", achvsArray);

				string jsonText = jsonObject.ToString ();

				// What is sent now; changes made while the request is in flight stay unsynced.
				var sentLevels = saveData.Levels.ToDictionary (l => l, l => l.changeCount);
				// The dictionaries hold each item's count as it was when jsonText was built, since
				// no yield comes between them. They cover every item, not only those sent, and
				// these values rather than the live ones are written back on success.
				var sentStats = saveData.Statistics.ToDictionary (s => s, s => s.count);
				// ToList copies the list, so achievements added during the request are not marked
				// seenInWeb afterwards.
				var sentAchievements = saveData.Achievements.ToList ();

				byte[] hashInput;
				// The checksum input is "POST", each non-null id, the exact jsonText that is
				// posted as content, then Salt.
				using (MemoryStream str = new MemoryStream ()) {
						using (StreamWriter wrt = new StreamWriter (str, Encoding.UTF8)) {
								wrt.Write ("POST");

								if (fbId != null)
										wrt.Write (fbId);

								if (gpId != null)
										wrt.Write (gpId);

								wrt.Write (jsonText);
								wrt.Write (Salt);
						}

						hashInput = str.ToArray ();
				}

				byte[] hash;
				using (SHA1 hasher = SHA1.Create()) {
						hasher.Initialize ();
						// Skips the 3-byte UTF-8 byte order mark, as in QuerySaveData.
						hasher.TransformFinalBlock (hashInput, 3, hashInput.Length - 3);
						hash = hasher.Hash;
				}
				
				string hashString = string.Concat (hash.Select (b => b.ToString ("X2")).ToArray ());

				// Setup request data
				WWWForm formData = new WWWForm ();
				if (fbId != null)
						formData.AddField ("fbId", fbId);
				if (gpId != null)
						formData.AddField ("playId", gpId);
				formData.AddField ("checksum", hashString);
				// The JSON goes as a binary part named content, with type application/json and no
				// file name.
				formData.AddBinaryData ("content", Encoding.UTF8.GetBytes (jsonText), null, "application/json");
		
				// Send the API request
				WWW w = new WWW (ApiUrl, formData);
		
				yield return w;
		
				// Check for errors
				if (!string.IsNullOrEmpty (w.error)) {
						lastError = w.error;
						// A transport failure leaves all web counters untouched, so the same
						// changes are sent again on the next upload.
						callback (SaveDataManager.OperationResult.Failed);
						yield break;
				}

				string result = w.text;

				// Parse JSON
				JSONNode responseObject = JSON.Parse (result);
		
				int status = responseObject ["status"].AsInt;
		
				// A negative status also leaves the web counters unchanged and reports Failed with
				// the server's errorMessage.
				if (status < 0) {
						Debug.LogWarningFormat ("Error saving data: {0}", responseObject ["errorMessage"].Value);
						lastError = responseObject ["errorMessage"].Value;
						callback (SaveDataManager.OperationResult.Failed);
						yield break;
				}
		
				// Update web counts
				foreach (var level in sentLevels) {
						level.Key.changeCountWeb = level.Value;
				}
		
				foreach (var stat in sentStats) {
						stat.Key.countWeb = stat.Value;
				}
		
				foreach (var achv in sentAchievements) {
						achv.seenInWeb = true;
				}

				// A successful upload clears lastError before reporting Succeeded.
				lastError = null;
				callback (SaveDataManager.OperationResult.Succeeded);
		}
}
