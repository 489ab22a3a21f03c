/*
 * Fetches bytes, strings (optionally zipped), textures and audio over the network, and probes
 * which API hosts answer. Each request gets its own component on a new GameObject from
 * InstantiateDownload; one Start* call launches a coroutine that usually destroys that object when
 * done. The coroutines share static per-priority counters, so higher-priority work here or in
 * DownloadLessonAssetsController holds back lower priorities. Texture downloads are merged by
 * local path through a static table, so later requests only add callbacks to the one in flight. A
 * separate static routine pings public addresses and requests a zipped JSON from several hosts
 * over http and https, then sets the static reachability flags and reports the timings.
 */
using UnityEngine;
using System.Collections;
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Scenes;
using Cyvibex.Utils;
using System.Collections.Generic;

using SimpleJSON;


namespace Cyvibex.IO
{
    public class DownloadScript : MonoBehaviour
    {
		/// <summary>
		/// Set by DetectReachableHostIe: first when the first valid response arrives, then
		/// recomputed from all results when the probe ends.
		/// </summary>
		public static bool IsInternetReachable = false;
		public static bool IsServerReachable = false;
		public static bool IsCFNotReachable = false;
		public static bool IsOnlyHTTPSReachable = false;
		public static bool IsRuServerReachable = false;

		/// <summary>
		/// Three hosts; the probe requests each over http and then https, so response index i
		/// belongs to host i / 2, and odd indices are https.
		/// </summary>
		public static string[] allApiHosts = new string[] {
			"api.main.example",
			"api.ru-mirror.example",
			"api.backup.example",
		};

		/// <summary>
		/// Holds the URL being fetched; texture batches store their URLs joined with newlines.
		/// </summary>
		[TextAreaAttribute(3,10)]
		public string urls;

        /// <summary>
        /// Cap on simultaneous downloads within one priority level.
        /// </summary>
        const int maxConcurrentDownloads = 3;

		/// <summary>
		/// localPath is the key this instance owns in instHash, and fileTs is the timestamp it was
		/// requested with. Both are set only by StartDownloadTextureDeduped.
		/// </summary>
		private string localPath = null;
		private ulong fileTs = 0;
		private int priority = 0;
		private int priorityIdx = 0;

		/// <summary>
		/// Priorities run from -5 to 5, giving 11 counters. Index 0 is the lowest priority, and a
		/// higher index means higher priority.
		/// </summary>
		private static int minPriority = -5;
		private static int maxPriority = 5;
		private static int totalPriorities = maxPriority - minPriority + 1;
		/// <summary>
		/// Number of slots in use per priority, shared by every instance. It is incremented when a
		/// slot is taken and decremented by ReleaseLock.
		/// </summary>
		private static int[] concurrentDownloads = new int[totalPriorities];

		/// <summary>
		/// Maps a local texture path to the instance downloading it, so duplicate requests can
		/// attach to that instance.
		/// </summary>
		private static Hashtable instHash = new Hashtable();

		/// <summary>
		/// Set when this instance handed its callback to another download. DestroyInstance then
		/// leaves that instance's table entry alone.
		/// </summary>
		private DownloadScript primaryInst = null;
		private List<Storage.TextureCallback> otherCallbacks = null;

		private Coroutine DoDownloadAudioCo = null;


		/// <summary>
		/// Network stats collected by the last host detection.
		/// </summary>
		public static Dictionary<string, object> netStatsReportDict = null;


		/// <summary>
		/// Clamps the priority into range. For example, 9 becomes 5 with index 10, and -7 becomes
		/// -5 with index 0.
		/// </summary>
		public static DownloadScript InstantiateDownload(int priority = 0)
		{
			DownloadScript ret = new GameObject("Downloading").AddComponent<DownloadScript>();
			ret.transform.parent = CyvibexController.tempObj.transform;

			ret.priority = Mathf.Min( maxPriority, Mathf.Max( minPriority, priority ) );
			ret.priorityIdx = ret.priority - minPriority;

			return ret;
		}

		private void ReleaseLock()
		{
			// Clamped at zero, so a release after CancelAllDownloads has reset the counters cannot
			// go negative.
			concurrentDownloads[ priorityIdx ] = Mathf.Max(0, concurrentDownloads[ priorityIdx ] - 1);
		}
		private void DestroyInstance()
		{
			// Only the instance that registered the path removes it; a merged duplicate has
			// primaryInst set and skips this.
			if( primaryInst == null && !string.IsNullOrEmpty(localPath) )
			{
				instHash.Remove( localPath );
			}
			GameObject.Destroy(gameObject);
		}

		private void FinalizeDownload()
		{
			// The slot is released before the object is destroyed, because destroying it ends the
			// coroutine.
			ReleaseLock();
			DestroyInstance();
		}


		/// <summary>
		/// Sums active downloads at the given priority and above, walking down from the top index.
		/// Priority 0 sums indices 10 to 5. Priority 6 starts at index 11, so the loop never runs
		/// and the result is 0.
		/// </summary>
		static public int ConcurentDownloads( int priority = 0 )
        {
            int cnt = 0;
            for (int i = totalPriorities - 1; i >= priority - minPriority; i--)
                cnt += concurrentDownloads[i];
            return cnt;
        }

        private bool IsNoWaitNeeded()
        {
            // Proceeds only when nothing of strictly higher priority is running in either
            // downloader and this level is below its cap. At priority 5 the higher-priority term
            // here is always 0.
            return ConcurentDownloads(priority + 1) + DownloadLessonAssetsController.ConcurentDownloads(priority + 1) <= 0
                && concurrentDownloads[ priorityIdx ] + 1 <= maxConcurrentDownloads;
        }

        private bool CheckNoWaitNeededAndLock()
        {
            // Coroutines run on the main thread, so nothing else can take the slot between this
            // check and the increment.
            bool lockTaken = IsNoWaitNeeded();

            if (lockTaken)
                concurrentDownloads[ priorityIdx ]++;

            return lockTaken;
        }

        private IEnumerator WaitBeforeDownload()
        {
            // Polls every 0.03 seconds, up to 990 times (roughly 30 seconds). It then takes the
            // slot whether or not one came free.
            for( int c = 990; c-- > 0; )
            {
                if (IsNoWaitNeeded())
                    break;

                yield return new WaitForSeconds( 0.03f );
            }

            concurrentDownloads[priorityIdx]++;
        }

        // cancel downloads done by this script only
        public static void CancelAllDownloads()
        {
            foreach( DownloadScript d in CyvibexController.tempObj.GetComponentsInChildren<DownloadScript>() )
                GameObject.Destroy(d.gameObject);

			// Destroyed objects never reach FinalizeDownload, so the counters and the dedup table
			// are reset here.
			for (int pri = totalPriorities - 1; pri >= 0; pri--)
				concurrentDownloads[ pri ] = 0;

			instHash.Clear();
        }


        public static void DownloadFailedCheckNetworkMessage( string subhint = "", bool force = false)
        {
            // Unless forced, the message appears only while HomeScene.isGameObject is set.
            if (HomeScene.isGameObject != null || force)
            {
                MessageBox.Show(Localization.Translate("CheckNetworkHint"), Localization.Translate("DownloadFailedTitle"), subhint : subhint);
                DialogM.Destroy();
            }
        }

			public void StartDownloadBytes(string url, Storage.BytesCallback callback)
			{
				urls = url;
				StartCoroutine(DoDownloadBytes(url, callback));
			}

			public void StartDownloadString(string url, Storage.StringCallback callback)
			{
				urls = url;
				StartCoroutine(DoDownloadString(url, "", callback, false));
			}

			/// <summary>
			/// Requests urlJson + ".zip" + suffix first. If that fails, DoDownloadString retries
			/// with the unzipped URL.
			/// </summary>
			public void StartDownloadStringAsZip(string urlJson, string suffix, bool doStore, Storage.StringCallback callback)
			{
				urls = urlJson;
				StartCoroutine(DoDownloadString(urlJson, suffix, callback, true, doStore));
			}

			public void StartDownloadTextures(string[] urls_, Texture2D[] texs, Storage.TexturesCallback callback)
			{
				urls = string.Join("\n", urls_);

				StartCoroutine(DoDownloadTextures(urls_, texs, callback));
			}

			public void StartDownloadTextureDeduped(string path, ulong ts, Storage.TextureCallback callback)
			{
				// A timestamp of 0 means a plain URL with no timestamp.
				string url = ts == 0 ? Storage.GetUrlFromPath(path) : Storage.GetUrlFromPathWithFileTimestamp(path, ts);

				urls = url;

				if (instHash.Contains(path))
				{
					DownloadScript ds = (DownloadScript) instHash[path];

					// An in-flight download of the same file at the same or newer timestamp is
					// reused. For example, with ts 100 in flight, a request at 100 joins it, while
					// a request at 200 starts its own download and replaces the table entry.
					if (ds.fileTs >= ts)
					{
						Dbg.Log("Deduping req to download " + path, Color.yellow);

						if (null == ds.otherCallbacks) ds.otherCallbacks = new List<Storage.TextureCallback>();
						ds.otherCallbacks.Add(callback);

						// Set before DestroyInstance so this throwaway instance does not
						// unregister the primary.
						primaryInst = ds;
						DestroyInstance(); // I_am_just_repeated_request
						return;
					}
					else
						instHash.Remove(path);
				}

				localPath = path;
				fileTs = ts;
				instHash.Add(path, this);
				StartCoroutine(DoDownloadTexture(url, callback));
			}

			public void StartDownloadAudio(string url, Storage.AudioCallback callback)
			{
				urls = url;
				DoDownloadAudioCo = StartCoroutine(DoDownloadAudio(url, callback));
			}
			public void StopDownloadingAudio()
			{
				// DoDownloadAudio clears this when it ends, so a finished download is not
				// finalized twice. A stopped coroutine never runs its own FinalizeDownload, so it
				// is done here.
				if (null != DoDownloadAudioCo)
				{
					StopCoroutine(DoDownloadAudioCo);
					DoDownloadAudioCo = null;
					FinalizeDownload();
				}
			}

			public static void ReportWWWErrorIfNeeded(string url, string errStr, string type = "na")
			{
				// An empty or null error means success, so nothing is reported.
				if (string.IsNullOrEmpty(errStr))
					return;

				string fileName = Storage.GetFileName(url);

				// Host-resolution and timeout errors are only logged and not sent as warning
				// events.
				if (!errStr.Contains("resolve destination host")
					&& !errStr.Contains("Request timeout")
					&& !errStr.Contains("Gateway Timeout")
				)
					Dbg.SendEventOnWarning(errStr, fileName, type,
						Settings.Language, 0, 0, url, false
					);

				Dbg.Log("Failed to download " + fileName + " from " + url + ", error: " + errStr, Color.yellow);
			}

			// =============== Fetching functions

			IEnumerator DoDownloadBytes(string url, Storage.BytesCallback callback)
			{
				// Takes a slot at once if allowed, otherwise waits; either way exactly one slot is
				// held until FinalizeDownload.
				if( !CheckNoWaitNeededAndLock() )
				{
					yield return StartCoroutine(WaitBeforeDownload());
				}

				Debug.Log("Downloading " + url);

				var www = new WWW(url);
				yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					callback(www.bytes);
				}
				else
				{
					ReportWWWErrorIfNeeded(url, www.error, "bytes");
					callback(null);
				}

				FinalizeDownload();
			}

			IEnumerator DoDownloadString(string urlJson, string suffix, Storage.StringCallback callback, bool tryZip, bool doStore = true)
			{
				if( !CheckNoWaitNeededAndLock() )
				{
					yield return StartCoroutine(WaitBeforeDownload());
				}

				// Runs at most twice: a failed zip attempt sets tryZip to false and loops once
				// with the plain URL. For urlJson "a.json" and suffix "?t=1" the tries are
				// "a.json.zip?t=1" and then "a.json?t=1".
				while(true)
				{
					string url = urlJson + (tryZip ? ".zip" : "") + suffix;
					Dbg.Log("Downloading " + url + (tryZip ? " as ZIP" : ""), Color.magenta);

					var www = new WWW(url);
					yield return www;

					if (string.IsNullOrEmpty(www.error))
					{
						string text = www.text;

						if (tryZip)
						{
							int byteLen = www.bytes == null ? 0 : www.bytes.Length;
							text = Unzipper.UnzipOneFile(www.bytes);
							if (text == null)
							{
								// Under 20 bytes, the file is reported as too short rather than as
								// an unzip failure.
								Debug.Log((byteLen < 20 ? "Too short Zip file (" + byteLen + ")" : "Failed to unzip file") + " from " + url);
								tryZip = false;
								continue;
							}
						}

						callback(text);

						// Stored under the path derived from the URL that actually succeeded,
						// which may be the zip URL.
						if (doStore)
							Storage.WriteString(Storage.GetPathFromUrl(url), text,
								false);

					}
					else
					{
						ReportWWWErrorIfNeeded(url, www.error, tryZip ? "strZip" : "str");

						if (tryZip)
						{
							tryZip = false;
							continue;
						}
						else
						{
							// Only the plain attempt reports failure to the caller; a zip failure
							// always falls through to it.
							callback(null);
						}
					}

					break;
				}

				FinalizeDownload();
			}

			IEnumerator DoDownloadTextures(string[] urls, Texture2D[] texs, Storage.TexturesCallback callback)
			{
				// Expects urls to have at least as many entries as texs. Entries with an empty URL
				// or an existing texture are not downloaded.
				for (int i = 0; i < texs.Length; i++)
				{
					string path = string.IsNullOrEmpty(urls[i]) ? string.Empty : Storage.GetPathFromUrl(urls[i]);

					if (!string.IsNullOrEmpty(path) && null == texs[i])
					{
						if( !CheckNoWaitNeededAndLock() )
						{
							yield return StartCoroutine(WaitBeforeDownload());
						}

						Debug.Log("Downloading " + urls[i]);

						var www = new WWW(urls[i]);
						yield return www;

						// The slot is released after each file, so the batch holds at most one
						// slot at a time.
						ReleaseLock();

						Texture2D tex2d = www.texture;

						if (string.IsNullOrEmpty(www.error) && null != tex2d)
						{
							texs[i] = tex2d;
							texs[i].name = "web";

							if (!string.IsNullOrEmpty(path))
								Storage.WriteBytes(path, www.bytes, false);
						}
						else
						{
							ReportWWWErrorIfNeeded(urls[i], www.error, "texture");
						}
					}

					// Any slot still empty gets a 1x1 texture whose pixel is set to transparent
					// black, so the callback never sees null entries.
					if (null == texs[i])
					{
						texs[i] = new Texture2D(1, 1);
						texs[i].SetPixel(0, 0, new Color(0, 0, 0, 0));
					}
				}

				callback(texs);

				// DestroyInstance rather than FinalizeDownload, because each slot was already
				// released inside the loop.
				DestroyInstance();
			}

			IEnumerator DoDownloadTexture(string url, Storage.TextureCallback callback)
			{
				if( !CheckNoWaitNeededAndLock() )
				{
					yield return StartCoroutine(WaitBeforeDownload());
				}

				Debug.Log("Downloading "+url+", concur."+concurrentDownloads[priorityIdx]);

				using( var www = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(url))
				{
					yield return www.SendWebRequest();

					bool isTexErr = false;
					Texture2D tex2d = null;

					if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
					{
						tex2d = UnityEngine.Networking.DownloadHandlerTexture.GetContent(www);

						string path = Storage.GetPathFromUrl(url);

						// A texture that fails the validity check is not cached, and the caller
						// gets a blank texture instead.
						if (Storage.IsTextureNotValid(tex2d, "DoDownloadTexture", url, false))
						{
							isTexErr = true;
						}
						else
							Storage.WriteBytes(path, www.downloadHandler.data, false);
					}
					else
					{
						ReportWWWErrorIfNeeded(url, www.error, "texture");
						isTexErr = true;
					}

					if (isTexErr)
						tex2d = new Texture2D(1, 1);

					// The primary callback and every merged callback receive the same texture
					// object.
					callback(tex2d);

                    if (otherCallbacks != null)
					{
						Dbg.Log("Calling deduped reqs: " + otherCallbacks.Count, Color.yellow);

						foreach (var ocb in otherCallbacks)
							ocb(tex2d);
					}
				}

				FinalizeDownload();
			}

			IEnumerator DoDownloadAudio(string url, Storage.AudioCallback callback)
			{
				const int loopingMaxEvents = 777;
				const int loopingCheckDelay = 100;

				bool shouldStream = url.IndexOf("file://") == -1;

				if (shouldStream && !CheckNoWaitNeededAndLock())
				{
					yield return StartCoroutine(WaitBeforeDownload());
				}

				if (CyvibexController.isWebGl)
				{
					// On WebGL the interop object plays the URL itself; the coroutine only waits
					// until it reports it can play.
					var audioSourceInterop = new StreamingAudioSourceInterop(url, CyvibexController.soundControl.gameObject, true);
					while (!audioSourceInterop.isCanPlay)
						yield return null;
					callback(audioSourceInterop);
					FinalizeDownload();
					DoDownloadAudioCo = null;
					yield break;
				}

				if (url.Contains("http"))
					Debug.Log("Downloading " + url + " as a " + (shouldStream ? "stream." : "file."));

				var www = new WWW(url);
				yield return www;

				int loop = 0;
				// Polls every 0.1 seconds, up to 777 times for streams (about 78 seconds) or 100
				// times for local files. The same loop counter continues into the clip-load wait
				// below, so both waits share one budget.
				while (!www.isDone && string.IsNullOrEmpty(www.error) && loop++ < (shouldStream ? loopingMaxEvents : loopingCheckDelay))
					yield return new WaitForSeconds(0.1f);

				if (string.IsNullOrEmpty(www.error) && www.isDone)
				{
					// Chosen by the last three characters: "a.ogg" gives OGGVORBIS, and anything
					// else, such as "a.mp3", gives MPEG.
					bool isOgg = url.Substring(url.Length - 3) == "ogg";
					var ac = www.GetAudioClip(false, shouldStream,
						isOgg ? AudioType.OGGVORBIS : AudioType.MPEG);

					if (null == ac)
					{
						callback(null);
						Debug.LogWarning("Failed to load  audioClip = null!");
					}
					else
					{
						while (ac.loadState == AudioDataLoadState.Loading && loop++ < (shouldStream ? loopingMaxEvents : loopingCheckDelay))
							yield return new WaitForSeconds(0.1f);

						if (ac.loadState == AudioDataLoadState.Loaded)
						{
							var sound = new StreamingAudioSourceInterop(url, CyvibexController.soundControl.gameObject, true);
							sound.clip = ac;
							callback(sound);
						}
						else
						{
							Debug.Log("Failed to load audio clip - state=" + ac.loadState + "; timeout=" + (loop * 0.1f) + "sec.");
							callback(null);
						}
					}
				}
				else
				{
					ReportWWWErrorIfNeeded(url, www.error, "audio, TO=" + loop);

					// Only remote streams show the network message. It is not forced, so it also
					// depends on HomeScene.isGameObject.
					if (shouldStream)
						DownloadScript.DownloadFailedCheckNetworkMessage("Audio download error", false);

					callback(null);
				}

				FinalizeDownload();
				DoDownloadAudioCo = null;
			}



			public static void DetectReachableHost(System.Action<string> callback)
			{
				// Runs on the main script's object, since this static method has no component of
				// its own.
				CyvibexController.mainScript.StartCoroutine(DetectReachableHostIe(callback));
			}

			/// <summary>
			/// Starts all pings and all six zip requests at once. It then polls every 0.015 seconds
			/// until everything has answered, 7 seconds of real time pass, or 466 polls run. The
			/// callback fires once, with the text of the first valid response.
			/// </summary>
			static IEnumerator DetectReachableHostIe(System.Action<string> callback)
			{
				Dbg.Log("=> Starting DetectReachableHostIe");

				var pingHosts = new List<string>();
				pingHosts.Add("203.0.113.1");
				pingHosts.Add("203.0.113.2");
				pingHosts.Add("203.0.113.3");
				pingHosts.Add("203.0.113.4");
				pingHosts.Add("8.8.8.8");
				pingHosts.Add("208.67.222.222");          // OpenDNS
				pingHosts.Add("114.114.114.114");         // 114DNS
				pingHosts.Add("77.88.8.8");               // Yandex DNS

				var apiHosts = new List<string>();
				var apiProto = new List<string>();
				// Outside production the three host slots all use Storage.ApiHost, so the six
				// requests differ only by protocol.
				var allApiHosts = Settings.ProductionServer ? DownloadScript.allApiHosts : new string[] { Storage.ApiHost, Storage.ApiHost, Storage.ApiHost };
				apiProto.Add("http"); apiHosts.Add(allApiHosts[0]);
				apiProto.Add("https"); apiHosts.Add(allApiHosts[0]);
				apiProto.Add("http"); apiHosts.Add(allApiHosts[1]);
				apiProto.Add("https"); apiHosts.Add(allApiHosts[1]);
				apiProto.Add("http"); apiHosts.Add(allApiHosts[2]);
				apiProto.Add("https"); apiHosts.Add(allApiHosts[2]);

				var pingInst = new List<Ping>();
				var pingTime = new List<int>();
				var respTime = new List<int>();

				foreach (var pingHost in pingHosts)
				{
					pingInst.Add(new Ping(pingHost));
					pingTime.Add(-1);
				}

				string zipPath = Storage.GetAddDataJsonPath() + ".zip";
				var wwwInst = new List<WWW>();

				for (int i = 0; i < apiHosts.Count; i++)
				{
					string url = Storage.GetUrlFromPath(zipPath, apiProto[i], apiHosts[i]) + Storage.GetUrlSuffixForTimestamp(0, true);
					Debug.Log("=> Try downloading " + url);
					wwwInst.Add(new WWW(url));
					respTime.Add(-1);
				}

				string warnStr = "";
				var waitTime = new WaitForSeconds(0.015f);
				int receivedPings = 0, receivedResp = 0;
				float startTime = Time.realtimeSinceStartup;

				for (int c = 0; c++ < 466; )
				{
					float t0 = Time.realtimeSinceStartup;
					yield return waitTime;
					// Half the last wait, capped at 0.5 seconds, is subtracted so a response is
					// timed as arriving mid-wait. A 0.04-second wait seen 1.3 seconds after start
					// gives round((1.3 - 0.02) * 1000) = 1280 ms.
					float dTime = Mathf.Min((Time.realtimeSinceStartup - t0) / 2, 0.5f);

					for (int i = 0; i < pingInst.Count; i++)
					{
						var pi = pingInst[i];
						if (pi.isDone && pingTime[i] < 0)
						{
							pingTime[i] = pi.time;
							receivedPings++;
						}
					}

					float t = Time.realtimeSinceStartup;

					for (int i = 0; i < wwwInst.Count; i++)
					{
						WWW w = wwwInst[i];
						if (w.isDone && respTime[i] < 0)
						{
							// Zero marks a finished request. It stays 0 for failures, fake files
							// and unzip errors, so the checks below treat only values above 0 as
							// valid answers.
							respTime[i] = 0;
							if (string.IsNullOrEmpty(w.error) && w.bytes != null && w.bytes.Length > 0)
							{
								var txt = Unzipper.UnzipOneFile(w.bytes);
								if (txt == null || txt.Length < 2)
								{
									string warn = "Failed to unzip file from " + apiProto[i] + "://" + apiHosts[i] + "; zipLen=" + w.bytes.Length;
									warnStr += warn + "\n";
									Debug.Log("=> " + warn);
								}
								else if (!txt.Contains("taps_to_share_coloring"))
								{
									string warn = "Fake file returned from " + apiProto[i] + "://" + apiHosts[i] + "; zipLen=" + w.bytes.Length + " txtLen=" + txt.Length;
									warnStr += warn + "\n";
									Debug.Log("=> " + warn);
								}
								else
								{
									respTime[i] = Mathf.RoundToInt(Mathf.Max(0f, (t - startTime - dTime) * 1000f));

									if (receivedResp < 1)
									{
										// Early flags from the first valid host only: indices 2–3
										// are the second host and 4–5 the third. These values are
										// overwritten at the end.
										IsInternetReachable = IsServerReachable = true;

										if (2 == i || 3 == i)
											IsRuServerReachable = IsCFNotReachable = true;
										if (4 == i || 5 == i)
											IsCFNotReachable = true;
										switch (i)
										{
											case 1: case 3: case 5:
												IsOnlyHTTPSReachable = true;
												break;
										}

										Debug.Log("=> Additional_data callback!!! url = " + apiProto[i] + "://" + apiHosts[i] + "  respTime = " + respTime[i]);

										Dbg.Log("=> Results on  callback inet=" + IsInternetReachable +
												" srv=" + IsServerReachable + " noCF=" + IsCFNotReachable + " https=" + IsOnlyHTTPSReachable);

										callback(txt);
									}

									receivedResp++;
								}
							}
							else if (!string.IsNullOrEmpty(w.error))
							{
								string warn = "Failed download " + apiProto[i] + "://" + apiHosts[i] + "; error: " + w.error;
								warnStr += warn + "\n";
								Debug.Log("=> " + warn);
							}
						}
					}

					if ((receivedPings >= pingInst.Count && receivedResp >= wwwInst.Count)
						|| t - startTime > 7f)
							break;
				}

				// When no ping came back but the server answered, the ping conditions below are
				// waived.
				bool cfNoTest = (receivedPings <= 0 && receivedResp > 0);

				IsInternetReachable = (receivedPings > 0 || receivedResp > 0);
				IsServerReachable = IsInternetReachable && receivedResp > 0;
				// Requires both first-host requests to fail and the second host to answer. The
				// last ping target (index 7) must also have answered, unless the ping conditions
				// are waived.
				IsRuServerReachable = IsServerReachable &&
					respTime[0] <= 0 && respTime[1] <= 0 && (respTime[2] > 0 || respTime[3] > 0) && (pingTime[7] >= 0 || cfNoTest);
				// Also requires the first host to fail, and then either the condition above or a
				// third-host answer together with ping 2 or 3 or the ping waiver.
				IsCFNotReachable = IsServerReachable && respTime[0] <= 0 && respTime[1] <= 0 &&
					(IsRuServerReachable || ((respTime[4] > 0 || respTime[5] > 0) && (pingTime[2] >= 0 || pingTime[3] >= 0 || cfNoTest)));
				// True only when every http request failed and at least one https request
				// succeeded.
				IsOnlyHTTPSReachable = IsServerReachable && respTime[0] <= 0 && respTime[2] <= 0 && respTime[4] <= 0 &&
					(respTime[1] > 0 || respTime[3] > 0 || respTime[5] > 0);

				var strPings = "Pings:";
				for (int i = 0; i < pingInst.Count; i++)
					strPings += "  [" + pingHosts[i] + "]=" + pingTime[i];
				Dbg.Log("=> " + strPings);

				var strResp = "Responses:";
				// Steps by two so each host shows its http/https times as one pair.
				for (int i = 0; i < wwwInst.Count; i+=2)
					strResp += " [" + apiProto[i] + "://" + apiHosts[i] + "]="+respTime[i] + "/" + respTime[i+1];
				Dbg.Log("=> " + strResp);

				Dbg.Log("=> Results on end DetectReachableHostIe: inet=" + IsInternetReachable +
						" srv=" + IsServerReachable + " noCF=" + IsCFNotReachable + " https=" + IsOnlyHTTPSReachable);

				// Remember the info, report if App backgrounded/closed in fast session
				var netStatsDict = new Dictionary<string, object> {
						{ "inetReachable", IsInternetReachable ? "true" : "false" }, { "srvReachable", IsServerReachable ? "true" : "false" },
						{ "cfNotReachable", IsCFNotReachable ? "true" : "false" }, { "onlyHttps", IsOnlyHTTPSReachable ? "true" : "false" }
					};
				// Ping values are milliseconds, or -1 if unanswered. Response values are -1 if
				// unfinished, 0 if failed, and otherwise milliseconds.
				for (int i = 0; i < pingHosts.Count; i++)
					netStatsDict.Add(pingHosts[i], pingTime[i].ToString());
				for (int i = 0; i < apiHosts.Count; i++)
					netStatsDict[apiProto[i] + ":" + apiHosts[i]] = respTime[i].ToString();

				netStatsReportDict = netStatsDict;

				Main.SendEvent("netStats", netStatsDict);
			}
	}
}
