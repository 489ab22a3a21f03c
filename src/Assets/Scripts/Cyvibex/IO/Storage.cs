/*
 * Maps relative storage paths to files under the app's persistent data directory and to API URLs,
 * and loads strings, bytes, textures and audio from disk or through DownloadScript downloads that
 * report back through callbacks. ApiHost, ApiProto and ApiVersionUrlString combine Settings with
 * DownloadScript reachability flags into the base URL that the GetUrlFromPath family puts in front
 * of a relative path, and GetPathFromUrl turns such a URL back into a path. Most loaders check
 * FileExists first and fall back to a download unless Settings forces web loading. The remaining
 * helpers read, write, serialize, unzip bundled Resources archives and clear storage, all by
 * putting `directory` in front of the relative path, so relative paths need a leading slash to
 * form a valid file path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.Networking;

using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.Utils;

using Dbg = Cyvibex.Utils.Dbg;


namespace Cyvibex.IO {

	/// <summary>
	/// Has only static members. Loaders hand results to the delegates below, which may run on a
	/// later frame when a download or coroutine finishes.
	/// </summary>
	public class Storage {

		public delegate void AudioCallback (StreamingAudioSourceInterop audioSourceInterop);
		public delegate void BoolCallback (bool success);
		public delegate void BytesCallback (byte[] bytes);
		public delegate void StringCallback (string str);
		public delegate void StringsCallback (string[] strs);
		/// <summary>
		/// May receive null: GetTexture calls it with null when a disk-only load finds no file.
		/// </summary>
		public delegate void TextureCallback (Texture2D texture);
		public delegate void TexturesCallback (Texture2D[] textures);
		public delegate void VoidCallback ();


        /// <summary>
        /// Root that every relative path is appended to. It is read once, when the type
        /// initializes.
        /// </summary>
        public readonly static string directory = Application.persistentDataPath;
        public readonly static string tmpDirectory = Application.temporaryCachePath;

        /// <summary>
        /// Set by code outside this class. When non-empty, ApiHost returns it before any other rule
        /// is checked.
        /// </summary>
        public static string tempServerFromDeepLink;
        public static bool isTempServerFromDeepLink() => !String.IsNullOrEmpty(tempServerFromDeepLink);

        /// <summary>
        /// Becomes the "v6" segment built by ApiVersionUrlString whenever the dev server rules do
        /// not apply.
        /// </summary>
        public readonly static int apiVersion = 6;

        /// <summary>
        /// For the Local server this reuses ApiHost, which may be localhost:3000 or the deep-link
        /// host. Every other server choice gets the fixed host.
        /// </summary>
        public static string webclientHost => Settings.ApiServer == Settings.ApiServerEnum.Local ? ApiHost : "swc.webclient.example";

        /// <summary>
        /// Order of precedence: deep-link host, then the offline placeholder, then the Production
        /// fallbacks, then the named servers, then the first entry of allApiHosts. Example:
        /// Production with DisableCache on and IsCFNotReachable false enters the second branch and
        /// gets allApiHosts[2].
        /// </summary>
        public static string ApiHost {
            get {
                if(isTempServerFromDeepLink()) {
                    return tempServerFromDeepLink;
                }

                // Stays the result when no branch below matches, for example Production with both
                // reachability flags clear and no Disable setting.
                var host = DownloadScript.allApiHosts[0];
                if(Settings.IsOffline) {
                    host = "foobar.cyvibex.org";

                } else if((DownloadScript.IsCFNotReachable && Settings.ApiServer == Settings.ApiServerEnum.Production) ||
                  (Settings.ApiServer == Settings.ApiServerEnum.Production && (Settings.DisableCloudFlare || Settings.DisableCache))) {
                    // Index 1 is used only when IsCFNotReachable and IsRuServerReachable are both
                    // true. Every other way into this branch, including DisableCloudFlare alone,
                    // uses index 2.
                    if(DownloadScript.IsCFNotReachable && DownloadScript.IsRuServerReachable) {
                        host = DownloadScript.allApiHosts[1];
                    } else {
                        host = DownloadScript.allApiHosts[2];
                    }

                } else if(Settings.ApiServer == Settings.ApiServerEnum.Local) {
                    host = "localhost:3000";
                } else if(Settings.ApiServer == Settings.ApiServerEnum.Staging) {
                    host = "stage.api.cyvibex.org";
                } else if(Settings.ApiServer == Settings.ApiServerEnum.Testing) {
                    host = "test.api.cyvibex.org";
                } else if(Settings.ApiServer == Settings.ApiServerEnum.Temp) {
                    host = "tmp.api.cyvibex.org";
                }

                return host;
            }
        }
        /// <summary>
        /// Uses https only when DownloadScript reports that only HTTPS is reachable. Otherwise
        /// plain http.
        /// </summary>
        public static string ApiProto => DownloadScript.IsOnlyHTTPSReachable ? "https" : "http";
        /// <summary>
        /// True only for the Testing or Local server in Development mode. It switches the version
        /// segment to "dev" and makes GetLessonsJsonPath use one file per language.
        /// </summary>
        private static bool IsDevServer => (Settings.ApiServer == Settings.ApiServerEnum.Testing || Settings.ApiServer == Settings.ApiServerEnum.Local) && Settings.ApiMode == Settings.ApiModeEnum.Development;
        public static string ApiVersionUrlString => IsDevServer ? "dev" : "v" + apiVersion.ToString();

        #region Path for when data is loaded over network
        /// <summary>
        /// Example: the God4Kids flavor on a non-dev server gives "/api/v6/g4k/languages.json", and
        /// any flavor not listed gives "/api/v6/languages.json".
        /// </summary>
        public static string GetLanguagesJsonPath () {
            string variationString = String.Empty;
            switch (AppConfig.flavor) {
                case AppConfig.Flavor.God4Kids:
                    variationString = "g4k";
                    break;
                case AppConfig.Flavor.MTStories:
                    variationString = "mtstories";
                    break;
                default:
                    break;
            }
            return "/api/" + ApiVersionUrlString + "/" + (variationString == String.Empty ? "" : variationString + "/") + "languages.json";
        }

        /// <summary>
        /// The same relative path is used as a local directory by GetFlagFileNamesList and
        /// UnpackPreloadedLanguagesFlags, so downloaded and unpacked flags land in one place.
        /// </summary>
        public static string GetLanguagesFlagsPath () => "/lessons/flags/" + Settings.BestResolution + "/";

        public static string GetAddDataJsonPath () => "/api/" + ApiVersionUrlString + "/additional_data.json";

		/// <summary>
		/// Example: level "3" gives "/api/v6/lessons/&lt;full code&gt;/level3.json". On the dev
		/// server the level is ignored and the whole language comes from "/api/dev/lessons/&lt;full
		/// code&gt;.json".
		/// </summary>
		public static string GetLessonsJsonPath(string language, string level) {
            string code = Localization.ToFullCode(language);
            string path = "/api/" + ApiVersionUrlString + "/lessons/" + code + "/level" + level + ".json";
            if (IsDevServer) {
				path = "/api/" + ApiVersionUrlString + "/lessons/" + code + ".json";
			}
			return path;
		}
        public static string GetAlphabetJsonPath(string language) {
            // Alphabets are addressed by the backend language name, not by the full code used for
            // lessons.
            language = Localization.GetBackendLanguageName(language);
            return "/api/" + ApiVersionUrlString + "/alphabets/alphabet-" + language + ".json";
        }

        public static string GetLessonsJsonPath(string language, int level) => GetLessonsJsonPath(language, Convert.ToString(level));

		public static string GetLessonsJsonUrl(string language, string level) => ApiProto + "://" + ApiHost + GetLessonsJsonPath(language, level);

		public static string GetLessonsJsonUrl(string language, int level) => GetLessonsJsonUrl(language, Convert.ToString(level));
        #endregion Path for when data is loaded over network

        /// <summary>
        /// Plain concatenation. The path must start with "/" or it runs into the host.
        /// </summary>
        public static string GetUrlFromPath(string path, string proto, string host) {
			return proto + "://" + host + path;
		}

        public static string GetUrlFromPath(string path) {
			return ApiProto + "://" + ApiHost + path;
		}

        /// <summary>
        /// Passes ts 0 with noCache forced, so every call gets a different random suffix and never
        /// hits a cached response.
        /// </summary>
        public static string GetUrlFromPathNoCache(string path) => GetUrlFromPath(path + GetUrlSuffixForTimestamp(0, true));

        /// <summary>
        /// Rounds the timestamp down to a multiple of 2000, so calls in the same window build the
        /// same URL and can share a cache entry. Example: 1700001234 minus 1234 gives 1700000000.
        /// </summary>
        public static string GetUrlFromPathShortCache(string path) {
            var tsMilli = TimeUtils.EpochSeconds;
            tsMilli -= tsMilli % 2000;
			return GetUrlFromPath(path + GetUrlSuffixForTimestamp((ulong) tsMilli));
        }

        public static string GetUrlFromPathWithFileTimestamp(string path, ulong ts) 
            => GetUrlFromPath(path + GetUrlSuffixForTimestamp(ts));

        /// <summary>
        /// Example without flags: ts 42 gives "?file_ts=42". With DisableCache or noCache set,
        /// random digits are appended straight after the timestamp, which makes each URL unique.
        /// </summary>
        public static string GetUrlSuffixForTimestamp(ulong ts, bool noCache = false) 
            => "?file_ts=" + ts + (Settings.DisableCache | noCache ? "03330" + UnityEngine.Random.Range(100000, 777777).ToString() : "");

        public static string GetDirectoryFromUrl(string url) => Path.GetDirectoryName(GetPathFromUrl(url));

        public static string GetPathFromUrl(string url) {
			if (url.StartsWith("http")) {
				url = url
					.Replace("https://", String.Empty)
					.Replace("http://", String.Empty);
				for (int i = 0; i < DownloadScript.allApiHosts.Length; i++) {
					url = url.Replace(DownloadScript.allApiHosts[i], String.Empty);
				}
				// ApiHost is removed as well, because it can be the deep-link, local or
				// placeholder host, which are not in allApiHosts.
				url = url.Replace(ApiHost, String.Empty);
				url = GetPathWoTs(url);
			}
			return url;
        }

        /// <summary>
        /// Cuts at the first '?', but only when it is not the first character, so "?x" is returned
        /// whole. RemoveQueryString cuts at the last '?' instead.
        /// </summary>
        public static string GetPathWoTs(string path) {
            if(string.IsNullOrEmpty(path)) {
                return path;
            }
            var idx = path.IndexOf('?');
            if(idx > 0) {
                path = path.Substring(0, idx);
            }
            return path;
        }

		/// <summary>
		/// Builds a file URL for UnityWebRequest. The Windows editor gets three slashes because its
		/// absolute path starts with a drive letter rather than "/".
		/// </summary>
		public static string GetUrlPathFromPath (string path) {
			var absPath = directory + path;
			string file = "file://";
			if (Application.platform == RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.WindowsPlayer) {
				file = "file:///";
			}
			return file + absPath;
		}

        /// <summary>
        /// Example: "/api/v6/lessons/x.json" becomes "/api/live/lessons/x.json". Only the version
        /// segment bounded by slashes is replaced.
        /// </summary>
        public static string GetLivePathFromPath(string path) => path.Replace("/" + ApiVersionUrlString + "/", "/live/");

		public static string GetConditionedPath(string path) {
			// With LoadAllFromWeb set, callers are sent to the live path instead of the versioned
			// one.
			if (Settings.LoadAllFromWeb) {
				return GetLivePathFromPath(path);
			} else {
				return path;
			}
		}

        #region Strings Stuff
        /// <summary>
        /// Results keep the input order. Null or empty paths become String.Empty without a load,
        /// and the callback fires once the number of finished loads reaches the count of non-empty
        /// paths.
        /// </summary>
        public static void GetStrings (string[] paths, StringsCallback callback) {
			string[] strs = new string[paths.Length];
			int totalStrs = 0;
			int maxStrs = 0;
			foreach (var path in paths) {
				if (! String.IsNullOrEmpty(path)) {
					maxStrs ++;
				}
			}
			for (int i = 0; i < paths.Length; i++) {
				if (! String.IsNullOrEmpty(paths[i])) {
					// Each lambda captures its own copy of the index. Capturing the loop variable
					// would make every lambda write to the slot after the last one.
					int ii = i;
					GetString(paths[ii], (str) => {
						strs[ii] = str;
						totalStrs ++;
						if (totalStrs >= maxStrs) {
							callback.Invoke(strs);
						}
					});
				} else {
					strs[i] = String.Empty;
				}
			}
			// Covers an empty array, or one with only empty paths: no load runs, so no lambda
			// would ever invoke the callback.
			if (maxStrs <= 0) {
				callback.Invoke(strs);
			}
		}

        public static void GetString(string path, StringCallback callback) => GetStringWithTs(path, 0, callback);
        /// <summary>
        /// Reads from disk unless LoadAllFromWebOnly is set. LoadAllFromWeb on its own only changes
        /// the log message here. For a download, ts 0 gives a no-cache URL and a non-zero ts gives
        /// a file-timestamp URL, so the cached copy follows the file version.
        /// </summary>
        public static void GetStringWithTs(string path, ulong ts, StringCallback callback) {
			bool exists = FileExists(path);
			if (Settings.LoadAllFromWebOnly == false && exists) {
				callback(ReadString(path));
				return;
			}
			if (Settings.LoadAllFromWeb) {
				Debug.Log("Downloading file “" + path + "”");
			} else {
				Debug.LogWarning("File “" + path + "” not found in the storage, starting download");
			}
			DownloadScript d = DownloadScript.InstantiateDownload();
            var url = ts == 0 ? GetUrlFromPathNoCache(path) : GetUrlFromPathWithFileTimestamp(path, ts);
			d.StartDownloadString(url, callback);
		}

        /// <summary>
        /// Skips the disk check. Unlike GetStringWithTs, ts 0 still yields "?file_ts=0", which
        /// stays cacheable unless DisableCache is set.
        /// </summary>
        public static void GetStringFromWeb(string path, ulong ts, StringCallback callback) {
			DownloadScript d = DownloadScript.InstantiateDownload();
			d.StartDownloadString(GetUrlFromPathWithFileTimestamp(path, ts), callback);
		}
        #endregion Strings Stuff

        #region Bytes Stuff
        public static void GetBytes (string path, BytesCallback callback) {
			// Downloads when web loading is forced, when running on a web platform, or when the
			// file is missing. The URL carries no timestamp suffix.
			if (Settings.LoadAllFromWeb || Cyvibex.Utils.CommonUtils.IsWebPlatform() || ! FileExists(path)) {
				Debug.Log("File " + path + " not found in the storage, starting download.");
				DownloadScript d = DownloadScript.InstantiateDownload();
				d.StartDownloadBytes(GetUrlFromPath(path), callback);
			} else {
				callback(ReadBytes(path));
			}
        }
        #endregion Bytes Stuff

        //.........................method for creating sandbox.................... 
		public static bool CheckSandboxExist()
		{
			// The path is relative and does not end in ".asset", so FileExists checks the file
			// under `directory`.
			string tmpPath = "/magic.mxt";
			return FileExists (tmpPath);
		}
		
		/// <summary>
		/// Creates the ".mxt" marker only when it is missing, so repeated calls leave it unchanged.
		/// Any ".txt" file of the same name is then deleted.
		/// </summary>
		public static void SaveMagicFileToSandbox()
		{
			string tmpPath = directory + "/magic.mxt";
			if (!File.Exists (tmpPath)) {
				StreamWriter w = File.CreateText(tmpPath);
				w.WriteLine("test");
				w.Close();
			}

			tmpPath = directory + "/magic.txt";
			if (File.Exists(tmpPath)) {
				File.Delete (tmpPath);
			}
		}

        #region Textures Stuff
        /// <summary>
        /// Without LoadAllFromWeb, loading goes through the sequential disk-first path. Otherwise
        /// every path is requested at once and the callback fires when the counter reaches
        /// paths.Length. Example: three paths with one empty give one placeholder plus two loads,
        /// for a count of 3.
        /// </summary>
        public static void GetTextures (string[] paths, TexturesCallback callback) {
			if (Settings.LoadAllFromWeb == false) {
				GetTexturesSequentially(paths, callback);
				return;
			}
			Texture2D[] textures = new Texture2D[paths.Length];
			int totalTexs = 0;
			int maxTexs = paths.Length;

			Dbg.LogDebug("have to get " + maxTexs + " texs", Color.green);

			for (int i = 0; i < paths.Length; i++) {
				if (string.IsNullOrEmpty(paths[i])) {
					// A 1x1 placeholder fills the slot of an empty path and counts toward the
					// total, so the callback gets no null slot for it.
					textures[i] = new Texture2D(1, 1);
					textures[i].SetPixel(0, 0, new Color());
					totalTexs ++;
					if(totalTexs >= maxTexs) {
						callback(textures);
					}
					continue;
				}

				int ii = i;
				GetTexture(paths[ii], (tex) => {
					Dbg.LogDebug("got " + (totalTexs + 1) + " texs so far", Color.green);
					textures[ii] = tex;
					totalTexs++;
					if (totalTexs >= maxTexs) {
						callback(textures);
					}
				});
			}
			// With zero paths the loop never runs, so the callback has to be called here.
			if (paths.Length == 0) {
				callback(textures);
			}
		}

		/// <summary>
		/// First pass: decodes every path already on disk and builds an API URL for each non-empty
		/// path. Empty paths leave a null URL and never count as loaded. If any slot is still
		/// unloaded, the URLs and the partly filled array go to StartDownloadTextures. Example: two
		/// paths both on disk give alreadyLoaded 2, and the callback runs at once.
		/// </summary>
		public static void GetTexturesSequentially(string[] paths, TexturesCallback callback) {
			Texture2D[] textures = new Texture2D[paths.Length];
			string[] urls = new string[paths.Length];
			int alreadyLoaded = 0;

			for (int i = 0; i < paths.Length; i++) {
				if (string.IsNullOrEmpty(paths[i])) continue;

				urls[i] = GetUrlFromPath(paths[i]);
				if (Settings.LoadAllFromWeb || ! FileExists(paths[i])) continue;

				byte[] bytes = Storage.ReadBytes(paths[i]);
				if (bytes == null) continue;

				textures[i] = Storage.GetTextureFromByte(bytes, paths[i]);
				if (textures[i] == null) continue;

				alreadyLoaded++;
			}

			if (alreadyLoaded < paths.Length) {
				DownloadScript d = DownloadScript.InstantiateDownload();
				d.StartDownloadTextures(urls, textures, callback);
			} else {
				callback(textures);
			}
		}

        /// <summary>
        /// Disk only, decoded by a coroutine. The callback gets null if the file is missing.
        /// </summary>
        public static void GetTextureFromDiskAsync(string path, TextureCallback callback) => GetTexture(path, callback, false, true, 0, true);

        /// <summary>
        /// Disk only, decoded synchronously before returning. The callback gets null if the file is
        /// missing.
        /// </summary>
        public static void GetTextureFromDisk(string path, TextureCallback callback) => GetTexture(path, callback, false, true, 0, false);

        /// <summary>
        /// Forces redownload and skips the disk, passing the file timestamp and download priority
        /// through.
        /// </summary>
        public static void GetTextureFromNetwork(string path, ulong ts, TextureCallback callback, int priority = 0)
            => GetTexture(path, callback, true, false, ts, false, priority);
        
        /// <param name="ts">Timestamp of last file change.</param>
        public static void GetTexture(string path, TextureCallback callback, bool redownload = false, bool diskOnly = false, ulong ts = 0UL, bool diskAsync = false, int priority = 0) {
			// ".asset" paths come from Resources synchronously unless redownload is requested.
			if (IsTexturePath (path) && redownload == false) {
				callback(GetTextureFromPath(path));
				return;
			}
			// Disk is used only when web loading is not forced and no redownload is requested. The
			// async coroutine runs when diskAsync is set and the "disableGetTextureAsync" feature
			// flag is absent; otherwise the file is decoded in place.
			if (Settings.LoadAllFromWeb == false && redownload == false && FileExists(path)) {
                if(diskAsync && !Features.HasFlag("disableGetTextureAsync")) {
                    ReadTextureFromFileAsync(path, callback);
                    return;
                } else {
                    byte[] fileBytes = ReadBytes(path); // Old sync version.
                    callback(GetTextureFromByte(fileBytes, path));
                    return;
                }
			}
			// Downloads go through StartDownloadTextureDeduped, keyed by path and timestamp, using
			// a DownloadScript created with the given priority.
			if (diskOnly == false) {
				DownloadScript d = DownloadScript.InstantiateDownload(priority);
				d.StartDownloadTextureDeduped(path, ts, callback);
				return;
			}
			// Reached only for diskOnly with no usable file.
			callback(null);
		}

		/// <summary>
		/// Input of 52 bytes or less gives a blank 1x1 texture. Bytes 44 to 47 are read as
		/// characters: anything other than "PVR!" is decoded with LoadImage and checked with
		/// IsTextureNotValid, showing the result on screen. Otherwise header integers are read with
		/// BitConverter in the machine's byte order.
		/// </summary>
		public static Texture2D GetTextureFromByte (byte[] pvrByte, string pathInfo="") {
			if (pvrByte == null || pvrByte.Length <= 52) {
				return new Texture2D (1, 1);
			}
			byte[] headerBytes = new byte[4];
			Buffer.BlockCopy(pvrByte, 44, headerBytes, 0, 4);
			string header = "";
			foreach (byte b in headerBytes) {
				header += Convert.ToChar(b).ToString() ;
			}
			if (header != "PVR!") {
				Texture2D tex = new Texture2D (1, 1, TextureFormat.ARGB32, false);
				tex.LoadImage (pvrByte);
				IsTextureNotValid(tex, "Failed get texture", pathInfo, true);
				return tex;
			}
			headerBytes = new byte [4];
			
			Buffer.BlockCopy(pvrByte, 0, headerBytes, 0, 4);
			// The integer at offset 0 is where pixel data starts. Everything from there to the end
			// of the array is passed on as raw texture data.
			int dataPos = BitConverter.ToInt32 (headerBytes, 0);
			
			headerBytes = new byte [4];
			Buffer.BlockCopy(pvrByte, 8, headerBytes, 0, 4);
			int texWidth = BitConverter.ToInt32 (headerBytes, 0);
			
			headerBytes = new byte [4];
			Buffer.BlockCopy(pvrByte, 4, headerBytes, 0, 4);
			int texHeight = BitConverter.ToInt32 (headerBytes, 0);
			
			headerBytes = new byte [4];
			Buffer.BlockCopy(pvrByte, 12, headerBytes, 0, 4);
			
			headerBytes = new byte [4];
			Buffer.BlockCopy(pvrByte, 24, headerBytes, 0, 4);
			int osBitPerPixel = BitConverter.ToInt32 (headerBytes, 0);
			
			headerBytes = new byte [1];
			Buffer.BlockCopy(pvrByte, 16, headerBytes, 0, 1);
			int pixelFormat = Convert.ToInt32 (headerBytes [0]);
			
			TextureFormat textureFormat = TextureFormat.ARGB32;
			
			// Pixel format byte 24 or 25 maps to PVRTC with 2 or 4 bits per pixel, and 47 maps to
			// ETC2_RGB for 2 or ETC2_RGBA8 for 4. Any other combination stays ARGB32. Example:
			// format 47 with 4 bits per pixel gives ETC2_RGBA8.
			if ((24 == pixelFormat || 25 == pixelFormat)) {
				if (2 == osBitPerPixel) {
					textureFormat = TextureFormat.PVRTC_RGBA2;
				} else if (4 == osBitPerPixel) {
					textureFormat = TextureFormat.PVRTC_RGBA4;
				}
			}
			else if (47 == pixelFormat) {
				if (2 == osBitPerPixel) {
					textureFormat = TextureFormat.ETC2_RGB;
				} else if (4 == osBitPerPixel) {
					textureFormat = TextureFormat.ETC2_RGBA8;
				}
			}
			
			int headerSize = dataPos;
			
			byte[] pvrTextureBytes = new byte[pvrByte.Length - headerSize];
			Buffer.BlockCopy(pvrByte, headerSize, pvrTextureBytes, 0, (pvrByte.Length - headerSize));
			
			// No mipmap chain, and linear color space, because the last argument is true.
			Texture2D t = new Texture2D(texWidth, texHeight, textureFormat, false, true);
			t.LoadRawTextureData(pvrTextureBytes);
			t.Apply();
			
			Debug.Log ("!!! TEXTURE FORMAT = "+t.format);

			return t;
		}

		/// <summary>
		/// The coroutine runs on CyvibexController.mainScript, so that object must be set and able
		/// to run coroutines when this is called.
		/// </summary>
		public static void ReadTextureFromFileAsync(string path, TextureCallback callback) => CyvibexController.mainScript.StartCoroutine(DoReadTextureFromFileAsync(path, callback));

		/// <summary>
		/// Decoding goes through UnityWebRequestTexture using a file URL. On a failed request or an
		/// invalid image, the callback gets a 1x1 blank and never null. An invalid image also
		/// deletes the file, so a later GetTexture finds it missing and downloads it again.
		/// </summary>
		private static IEnumerator DoReadTextureFromFileAsync(string path, TextureCallback callback) {
			Texture2D texture = null;
			bool failedTex = false;
			string url = GetUrlPathFromPath(path);
			using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url)) {
				yield return uwr.SendWebRequest();
				if(uwr.result != UnityWebRequest.Result.Success) {
					Dbg.LogWarning("Failed reading texture from path = " + url + ", err=" + uwr.error);
					failedTex = true;
				} else {
					texture = DownloadHandlerTexture.GetContent(uwr);
					if(IsTextureNotValid(texture, "Failed get texture", path)) {
					    failedTex = true;
					    DeleteFile(path);
                    }
				}
			}
			if(failedTex) {
				texture = new Texture2D(1, 1);
			}
			callback(texture);
		}

		/// <summary>
		/// Null is always invalid. A non-null texture counts as invalid only if it is 8x8 with a
		/// texel size of 1/8 and its pixels equal failColor32. Until GetFailTexture has captured
		/// those pixels, every non-null texture passes.
		/// </summary>
		public static bool IsTextureNotValid(Texture2D texture, string messageIfNotValid, string path, bool isShowOnScreen = false) {
			bool isNotValidTex = texture == null || (texture.width == 8 && texture.height == 8 && texture.texelSize.x == 0.125F);
			if(isNotValidTex && texture != null) {
				isNotValidTex = failColor32 != null ? Equivalent(texture.GetPixels32(), failColor32) : false;
			}

			if (isNotValidTex) {
				Dbg.LogDevWarning("The data is not a valid image, texture=" + (texture != null ? texture.width + "x" + texture.height : "null"), messageIfNotValid, path, isShowOnScreen);
			}
			return isNotValidTex;
		}
		/// <summary>
		/// Stays null until GetFailTexture succeeds, so it should run before loaded textures are
		/// validated.
		/// </summary>
		private static Color32[] failColor32;
		/// <summary>
		/// Created lazily by GetLocalImageFileAndResize in debug mode and reused on later calls.
		/// </summary>
		private static DebugY7 ctrlY7 = null;

		/// <summary>
		/// Decodes a bundled unreadable image and keeps its pixels only if the result has the 8x8
		/// shape that IsTextureNotValid looks for. The resource must exist, because its bytes are
		/// read without a null check.
		/// </summary>
		public static void GetFailTexture() {
			TextAsset testJpgAsset = (TextAsset) Resources.Load("unreadableJpgForTest");
			Texture2D unreadableTex = new Texture2D(1,1);
			unreadableTex.LoadImage(testJpgAsset.bytes);
			if(unreadableTex != null && unreadableTex.width == 8 && unreadableTex.height == 8 && unreadableTex.texelSize.x == 0.125F) {
			    failColor32 = unreadableTex.GetPixels32();
			}
		}
		/// <summary>
		/// Element-by-element comparison. Different lengths give false, and two empty arrays give
		/// true.
		/// </summary>
		public static bool Equivalent(Color32[] bytes1, Color32[] bytes2) {
			if (bytes1.Length != bytes2.Length) {
				return false;
			}
			for (int i = 0; i < bytes1.Length; i++) {
				if (! bytes1[i].Equals(bytes2[i])) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs synchronously: a missing file leaves a blank 4x4 texture, and an empty path leaves
		/// its slot null.
		/// </summary>
		private static void GetTexturesFromLocalStorage(string[] paths, TexturesCallback callback) {
			Texture2D[] textures = new Texture2D[paths.Length];
			for (int i = 0; i < paths.Length; i++) {
				if (! String.IsNullOrEmpty(paths[i])) {
					textures[i] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
					if (FileExists(paths[i])) {
						textures[i].LoadImage(ReadBytes(paths[i]));
					}
				}
			}
			callback(textures);
		}

		/// <summary>
		/// Reads an image from disk, rescales it, writes it back over the same path as PNG, and
		/// returns it. If the file is missing it returns null, but the callback still runs.
		/// </summary>
		public static Texture2D GetLocalImageFileAndResize(string path, System.Action callback = null, bool isDebug = false) {
			Texture2D texture = null;

			int sizeFactor = 0;
	        int blurMode = 2;
			bool isRedCorrect = true;
			bool isBilinear = true;
			bool isColorCorrect = true;

			Color multiColor = new Color(0.45F, 0.75F, 1.0F, 0.70F);
			int maxHWPx = 512;

			// In debug mode every tuning value comes from the DebugY7 component instead of the
			// defaults above.
			if ( isDebug) {
				if(ctrlY7 == null) {
					var dbgObj = new GameObject("DebugY7");
					ctrlY7 = dbgObj.AddComponent<DebugY7>();
				}
				sizeFactor = ctrlY7.SizeFactor;
				blurMode = ctrlY7.BlurMode;
				isRedCorrect = ctrlY7.RedCorrect;
				isBilinear = ctrlY7.isBilinear;
				isColorCorrect = ctrlY7.ColorCorrect;
				multiColor = ctrlY7.MultiColor;
            }

			if (FileExists(path)) {
				texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
				texture.LoadImage(ReadBytes(path));  // одновременно и фон и ресайз
				int oldW = texture.width;
				int oldH = texture.height;
				int newH = oldH, newW = oldW;
				// A sizeFactor from 1 to 16 divides both sides: 1024x768 with factor 4 becomes
				// 256x192. Otherwise the height becomes 512 and the width keeps the aspect ratio:
				// 1024x768 gives (int)(512*1024/768.0) = 682.
				if (sizeFactor > 0 && sizeFactor <= 16) {
					newW = oldW / sizeFactor;
					newH = oldH / sizeFactor;
                } else if(maxHWPx > 0) {
					newH = maxHWPx;
					newW = (int) ((float)newH * oldW / oldH);
                }        

				// maxHWPx is 512 here, so this test always passes and scaling always runs.
				if (sizeFactor !=0  ||  maxHWPx != 0  ||  isRedCorrect ||  blurMode > 0  ||  isColorCorrect) {
					if (isBilinear) {
						// The multiply color is passed only when color correction is on; otherwise
						// a zeroed Color goes in.
						TextureScale.Bilinear(texture, newW, newH, isColorCorrect ? multiColor : new Color(), blurMode, isRedCorrect);
					} else {
						TextureScale.Point(texture, newW, newH, isColorCorrect ? multiColor : new Color(), blurMode, isRedCorrect);
					}
				}

				// The file keeps its name but now holds PNG bytes, whatever its original format.
				byte[] bytes = texture.EncodeToPNG();
				Storage.WriteBinaryBytes(path, bytes);
			}
			if (callback != null) {
				callback();
			}
			return texture;
		}
        #endregion Textures Stuff

        /// <summary>
        /// Plays from a file URL when the file is on disk, and streams from the API URL otherwise.
        /// The DownloadScript is returned so the caller can reach the running download.
        /// </summary>
        public static DownloadScript GetAudioSource(string path, AudioCallback callback) {
			string url;

			if (FileExists(path)) {
				string file = "file://";
				if (Application.platform == RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.WindowsPlayer) {
					file = "file:///";
				}
				url = file + directory + path;
			} else {
				url = GetUrlFromPath(path);
			}

			DownloadScript downloadScript = DownloadScript.InstantiateDownload();
			downloadScript.StartDownloadAudio(url, callback);

			return downloadScript;
		}

		public static void UnpackWebViewFiles (string zipUrl, string destDir, Action<bool> callback) {
			// zipUrl is already a full URL, so only the no-cache suffix is added. The callback
			// gets true only when bytes arrived and the unzip into destDir succeeded.
			string url = zipUrl + GetUrlSuffixForTimestamp(0, true);
			DownloadScript.InstantiateDownload().StartDownloadBytes(url, (bytes) => {
				if(bytes != null && Unzipper.Unzip(bytes, destDir, false)) {
					Debug.Log("UnpackWebViewFiles: unpacking “" + url + "”.");
                    callback(true);
				} else {
					Debug.LogWarning("UnpackWebViewFiles: unpacking “" + url + "” failed.");
                    callback(false);
				}
			});
		}

		/// <summary>
		/// The archive path is relative to the API host, and its contents are unzipped into the
		/// storage root.
		/// </summary>
		public static void GetArchive (string archivePath, BoolCallback callback) {
			string url = GetUrlFromPath(archivePath);
			DownloadScript.InstantiateDownload().StartDownloadBytes(url, (bytes) => {
				if(bytes != null && UnpackBytes(bytes)) {
					Debug.Log("Storage.GetArchive: unpacking “" + archivePath + "”.");
					callback(true);
				} else {
					Debug.LogWarning("Storage.GetArchive: unpacking “" + archivePath + "” failed.");
					callback(false);
				}
			});
		}

		public static bool UnpackBytes (byte[] bytes) => Unzipper.Unzip(bytes, directory);


		/// <summary>
		/// Sentinel that FreeSpace always returns.
		/// </summary>
		public static readonly long NO_INFORMATION_AVAILABLE = -1L;

		public static long FreeSpace => NO_INFORMATION_AVAILABLE;

		/// <summary>
		/// ".asset" paths refer to Resources and are checked by loading the asset, not by looking
		/// at the disk.
		/// </summary>
		public static bool FileExists (string path) {
			if (! IsTexturePath(path)) {
				return File.Exists(directory + path);
			} else {
				return IsTextureAvailable(path);
			}
		}

		public static bool DirectoryExists (string path) => Directory.Exists(directory + path);

		public static void CreateDirectory (string path) => Directory.CreateDirectory(directory + path);

		/// <summary>
		/// Adds up the sizes of every file in all subdirectories, or returns 0 when the directory
		/// is missing.
		/// </summary>
		public static long GetDirectorySize (string path) {
			long bytes = 0;
			DirectoryInfo dir = new DirectoryInfo(directory + path);
			if (dir != null  &&  dir.Exists) {
				foreach (FileInfo f in dir.GetFiles("*.*", SearchOption.AllDirectories)) {
					bytes += f.Length;
				}
			}
			return bytes;
		}

		/// <summary>
		/// Gives default(DateTime), which is DateTime.MinValue, when the file is missing, and local
		/// time otherwise.
		/// </summary>
		public static DateTime GetFileLastWriteTime (string path) {
			var dateTime = new DateTime();
			if (FileExists(path)) {
				dateTime = File.GetLastWriteTime(directory + path);
			}
			return dateTime;
		}

		/// <summary>
		/// The query is removed first, so "a/b.png?x=1" gives "b.png".
		/// </summary>
		public static string GetFileName (string path) {
			if (String.IsNullOrEmpty(path)) {
				return String.Empty;
			}
			return Path.GetFileName(RemoveQueryString(path));
		}

        public static string GetAbsolutePath(string path) => directory + path;

		/// <summary>
		/// Returns bare names of files matching "flag-*" in the flags directory, or an empty list
		/// if the directory is missing.
		/// </summary>
		public static List<string> GetFlagFileNamesList () {
			List<string> names = new List<string>();
			string dirString = directory + GetLanguagesFlagsPath();
			if (Directory.Exists(dirString)) {
				foreach (string dir in Directory.GetFiles(dirString, "flag-*")) {
					names.Add(Path.GetFileName(dir));
				}
			}
			return names;
		}

		/// <summary>
		/// Not recursive. Each result keeps its path relative to `directory`:
		/// "&lt;directory&gt;/x/a.json" becomes "/x/a.json". Returns null when the folder is
		/// missing.
		/// </summary>
		public static string[] GetFileList (string path) {
			string folderPath = directory + path;
			if (! Directory.Exists(folderPath)) {
				return null;
			}
			string[] files = Directory.GetFiles(folderPath);
			for (int i = 0; i < files.Length; i++) {
				files[i] = files[i].Substring(directory.Length, files[i].Length - directory.Length);
			}
			return files;
		}

		/// <summary>
		/// Strips folderPath from each entry, so names keep a leading separator unless path ends
		/// with one. The storageDir argument lets a caller list a root other than `directory`.
		/// </summary>
		public static string[] GetFileNamesList (string path, string storageDir = null) {
			if (storageDir == null) {
				storageDir = directory;
			}
			string folderPath = storageDir + path;
			if (! Directory.Exists(folderPath)) {
				return null;
			}
			string[] files = Directory.GetFiles(folderPath);
			for (int i = 0; i < files.Length; i++) {
				files[i] = files[i].Substring(folderPath.Length, files[i].Length - folderPath.Length);
			}
			return files;
		}

		/// <summary>
		/// Returns null when the file is missing or an IOException occurs. Other exception types,
		/// such as access errors, propagate to the caller.
		/// </summary>
		public static byte[] ReadBytes (string path) {
			string filePath = directory + path;
			if (File.Exists(filePath)) {
				try {
					FileStream fileStream = File.OpenRead(filePath);
					byte[] bindata = new byte [fileStream.Length];
					fileStream.Read(bindata, 0, bindata.Length);
					fileStream.Close();
					return bindata;
				}
				catch (IOException e) {
					Debug.LogWarning("Cannot read file, error message: “" + e.Message + "”.");
					return null;
				}
			} else {
				return null;
			}

		}

		/// <summary>
		/// Creates missing parent directories and overwrites any existing file. An IOException is
		/// only logged, so the caller gets no failure signal.
		/// </summary>
		public static void WriteBytes (string path, byte[] bytes, bool isAbsolutePath = false) {
			string filePath = isAbsolutePath ? path : directory + path;
			try {
				string dirName = Path.GetDirectoryName(filePath);
				if (!Directory.Exists(dirName)) {
					Directory.CreateDirectory(dirName);
				}
				FileStream fileStream = File.Create(filePath);
				fileStream.Write(bytes, 0, bytes.Length);
				fileStream.Close();
			}
			catch (IOException e) {
				Debug.LogWarning("Cannot save file, error message: “" + e.Message + "”.");
			}
		}

        // The one with  \"Binary\".
		public static byte[] ReadBinaryBytes (string path) {
			// Same contract as ReadBytes, but here the existence check also sits inside the try
			// block.
			string filePath = directory + path;
			try {
				if (File.Exists(filePath)) {
					byte[] data;
					using (FileStream fs = File.OpenRead(filePath)) {
						using (BinaryReader reader = new BinaryReader(fs)) {
							data = new byte[fs.Length];
							data = reader.ReadBytes((int)fs.Length);
						}
					}
					return data;
				} else {
					return null;
				}
			}
			catch (IOException e) {
				Debug.LogWarning("Cannot read file, error message: “" + e.Message + "”.");
				return null;
			}
		}
		
		/// <summary>
		/// BinaryWriter.Write(byte[]) writes the raw bytes without a length prefix, so ReadBytes
		/// and ReadBinaryBytes read the file back byte for byte.
		/// </summary>
		public static void WriteBinaryBytes(string path, byte[] bytes) {
			string filePath = directory + path;
			string dirName = Path.GetDirectoryName(filePath);
			try {
				if (!Directory.Exists(dirName)) {
					Directory.CreateDirectory(dirName);
				}
				using (FileStream fs = new FileStream(filePath, FileMode.Create)) {
					using (BinaryWriter writer = new BinaryWriter(fs)) {
						writer.Write(bytes);
					}
				}
			}
			catch (IOException e) {
				Debug.LogWarning("Cannot save file, error message: “" + e.Message + "”.");
			}
		}
        // ^^^^^^^ --- The one with  \"Binary\".

        // The one with  \"Serialize\".
		public static byte[] DeserializeBytes (string path) {
			// Reads only files in the BinaryFormatter format written by SerializeBytes, not raw
			// files from WriteBytes. The binder lets only byte[] through, and anything else ends
			// up as a null return. IOException is not caught here.
			string filePath = directory + path;
			
			try {
				if (File.Exists(filePath)) {
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Binder = new ByteArrayBinder();
					byte[] data;
					
					using (FileStream fs = File.OpenRead(filePath)) {
						data = new byte[fs.Length];
						data = (byte[]) formatter.Deserialize(fs);
					}
					return data;
				} else {
					return null;
				}
				
			} catch (SerializationException e) {
				Debug.LogWarning("Cannot read file, error message: “" + e.Message + "”.");
				return null;
			}
		}

		private sealed class ByteArrayBinder : SerializationBinder {
			/// <summary>
			/// Accepts only the exact full name of byte[]. Any other type name throws, which aborts
			/// deserialization.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) {
				if (typeName == typeof(byte[]).FullName) {
					return typeof(byte[]);
				}
				throw new SerializationException("Unexpected type " + typeName);
			}
		}
		
		/// <summary>
		/// Only SerializationException is caught. An IOException, such as a locked file, reaches
		/// the caller.
		/// </summary>
		public static void SerializeBytes(string path, byte[] bytes) {
			string filePath = directory + path;

			string dirName = Path.GetDirectoryName(filePath);
			try {
				if (!Directory.Exists(dirName)) { Directory.CreateDirectory(dirName); }
				BinaryFormatter formatter = new BinaryFormatter();
				
				using (FileStream fs = File.OpenWrite(filePath)) {
					formatter.Serialize(fs, bytes);
				}
				
			} catch (SerializationException e) {
				Debug.LogWarning("Cannot save file, error message: “" + e.Message + "”.");
			}
		}

        // Уже сериализованный объект.
		public static void SerealizeObj(string fileName, string language, object objForSave) {
			// Writes "<language storage path>/<fileName>.bytes", creating the directory first and
			// overwriting any existing file. The object must be serializable by BinaryFormatter,
			// and no exception is caught.
			string storagePathOfLanguage = LessonResult.GetStoragePathByLanguage(language);
			string fullFilePath = directory + storagePathOfLanguage + "/" + fileName + ".bytes";
			if(!DirectoryExists(storagePathOfLanguage)) {
				CreateDirectory(storagePathOfLanguage);
            }
			BinaryFormatter formatter = new BinaryFormatter();			
			using (FileStream fs = new FileInfo(fullFilePath).Create()) {
				formatter.Serialize(fs, objForSave);
				fs.Flush();
			}
		}

        // Десериализует объект.
		public static void DeSerealizeObj(string fileName, string language, out object objForLoad) {
			// Reads the same file SerealizeObj writes and sets null when it is missing.
			// Deserialization errors propagate.
			string fullFilePath = directory + LessonResult.GetStoragePathByLanguage(language) + "/" + fileName + ".bytes";
			if (File.Exists(fullFilePath)) {
				FileInfo fileInfo = new FileInfo(fullFilePath);
				BinaryFormatter formatter = new BinaryFormatter();                
				using (FileStream fs = fileInfo.OpenRead()) {                
					objForLoad = formatter.Deserialize(fs);
				}
			} else {
				objForLoad = null;
            }			
		}
        // ^^^^^^^^^^ --- The one with  \"Serialize\".

        public static string ReadString (string path) {
			// Returns null when the file is missing. The whole file is read into one string.
			string filePath = directory + path;
			if (File.Exists(filePath)) {
				StreamReader sr = new StreamReader(filePath);
				string str = sr.ReadToEnd();
				sr.Close();
				return str;
			} else {
				return null;
            }
		}

		/// <summary>
		/// Cuts at the last '?' and returns "" for null or empty input. Example: "/a?b?c" gives
		/// "/a?b", where GetPathWoTs would give "/a".
		/// </summary>
		public static string RemoveQueryString (string path) {
			if (String.IsNullOrEmpty(path)) {
				return String.Empty;
			}

			int questionMarkIndex = path.LastIndexOf('?');
			if (questionMarkIndex < 0) {
				return path;
			} else {
				return path.Substring(0, questionMarkIndex);
			}
		}

		public static bool WriteString (string path, string s, bool isAbsolutePath = false) {
			// The query is removed first, so a path copied from a URL with "?file_ts=..." saves to
			// the same file as the plain path.
			path = RemoveQueryString(path);
			string filePath = isAbsolutePath ? path : directory + path;
			// Creates parent directories and returns false on any exception instead of throwing.
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				StreamWriter sw = new StreamWriter(filePath);
				sw.Write(s);
				sw.Close();
				return true;
			} catch (Exception e) {
				Debug.LogWarning("Cannot save string, error message: ''" + e.Message + "''.");
				return false;
			}
		}

		/// <summary>
		/// Both paths are absolute. Returns "" after copying with overwrite, or a message naming
		/// the missing source and/or the missing destination directory. Exceptions from File.Copy
		/// itself propagate.
		/// </summary>
		public static string FileCopy (string sourFilePath, string destFilePath) {
			string sourError = File.Exists(sourFilePath) ? String.Empty  :  "not exist source file " + sourFilePath;
			string sourDir = Path.GetDirectoryName(destFilePath);
			string error = sourError + ( Directory.Exists(sourDir) ? String.Empty : "  not exist dest dir " + sourDir);
			if(error == String.Empty) {
				File.Copy(sourFilePath, destFilePath, true);
			}
			return error;
		}

		/// <summary>
		/// A missing resource is not a failure; only a failed write is. The JSON is saved at the
		/// same relative path that is requested from the server, so GetString later finds it on
		/// disk. Flags are unpacked either way, and the result is false if either step failed.
		/// </summary>
		public static bool UnpackPreloadedLanguagesDataAndFlags () {
			bool res = true;
			TextAsset textAsset = Resources.Load<TextAsset>("Preloaded/languages_data");
			if (textAsset != null) {
				Debug.Log("Unzipping languages JSON files.");
				if (! Storage.WriteString(GetLanguagesJsonPath(), textAsset.text)) {
					res = false;
					Cyvibex.Utils.Dbg.LogWarning("Not loaded Preloaded/languages_data!!!");
				}
			}
			res &= Storage.UnpackPreloadedLanguagesFlags();
			return res;
		}

		/// <summary>
		/// Unzips bundled flags into the flags directory. A missing asset returns true.
		/// </summary>
		public static bool UnpackPreloadedLanguagesFlags () {
			bool res = true;
			TextAsset textAsset = Resources.Load<TextAsset>("Preloaded/languages_flags");
			if (textAsset != null  &&  res == true) {
				Debug.Log("Unzipping lesson icons files.");
				if (! Unzipper.Unzip(textAsset.bytes, directory + GetLanguagesFlagsPath(), true)) {
					res = false;
					Cyvibex.Utils.Dbg.LogWarning("Not loaded Preloaded/languages_flags!!!");
				}
			}
			return res;
		}
		
		/// <summary>
		/// Lesson JSON is unzipped into the storage root. Icons are unpacked only if that
		/// succeeded, and IconsDownloaded is set only when the icon unzip succeeds. Missing assets
		/// do not count as failures.
		/// </summary>
		public static bool UnpackPreloadedJsonAndIcons () {

			bool res = true;

			TextAsset textAsset = Resources.Load<TextAsset>("Preloaded/lessons-json");
			if (textAsset != null) {
				Debug.Log("Unzipping JSON files.");
				if (! Unzipper.Unzip(textAsset.bytes, directory)) {
					res = false;
				}
			}

			textAsset = LessonIconController.GetPreloadedIconArchive();
			if (textAsset != null  &&  res == true) {
				Debug.Log("Unzipping lesson icons files.");
				if (! Unzipper.Unzip(textAsset.bytes, directory)) {
					res = false;
				} else {
					Settings.IconsDownloaded = true;
				}
			}

			return res;
		}
		
		/// <summary>
		/// Only on success is the downloaded-assets list saved and PreloadedAssetsUnpacked set. A
		/// failure leaves both untouched.
		/// </summary>
		public static void UnpackPreloaded () {
			Debug.Log("UnpackPreloaded: started.");
			var sw = System.Diagnostics.Stopwatch.StartNew();
			
			bool result = UnpackPreloadedJsonAndIcons();
			if(result) {
                Lesson.SaveAssetsDownloadedList();
            }

			if (result) {
				Settings.PreloadedAssetsUnpacked = true;
				Debug.Log("UnpackPreloaded: finished, it took " + sw.ElapsedMilliseconds + "ms.");
			} else {
				Debug.LogWarning("UnpackPreloaded: failed.");
			}
		}

		/// <summary>
		/// Deletes every file under the storage root but leaves the directory tree in place.
		/// </summary>
		public static void Clear () {
			Debug.Log("Deleting all cached files.");
			Clear("");
		}

		public static void Clear (string relativePath) => Clear(directory + relativePath, true);

		/// <summary>
		/// FileExists runs before the slash is added, so a path without a leading slash is checked
		/// against "&lt;directory&gt;name" but deleted at "&lt;directory&gt;/name".
		/// </summary>
		public static void DeleteFile (string relativePath) {
			if(FileExists(relativePath)) {
				if (!relativePath.StartsWith("/")) {
					relativePath = "/" + relativePath;
				}
				try {
					File.Delete(directory + relativePath);
				}
				catch (Exception e) {
					Debug.LogWarning("Cannot delete file, error message: “" + e.Message + "”.");
				}
			}
		}

		/// <summary>
		/// Deletes the files at each level one by one, logging and skipping any that fail, then
		/// recurses into subdirectories. Directories themselves are never removed. A missing
		/// directory only logs a warning.
		/// </summary>
		private static void Clear (string path, bool useAbsolutePath) {
			if (Directory.Exists(path)) {
				string[] dirsArray = Directory.GetDirectories(path);
				string[] filesArray = Directory.GetFiles(path);
				for (int i = 0; i < filesArray.Length; i++) {
					try {
						File.Delete(filesArray[i]);
					} catch (Exception e) {
						Debug.LogWarning("Cannot delete file " + filesArray[i] + ": " + e.Message);
					}
				}
				for (int i = 0; i < dirsArray.Length; i++) {
					Clear(dirsArray[i], true);
				}
			} else {
				Dbg.LogDevWarning("Storage.Clear", "Directory <" + path + "> does not exist.", path);
			}
		}

		/// <summary>
		/// Example: "Thumbnails/tn_result.asset" gives "Thumbnails/tn_result", the extension-free
		/// form that Resources.Load expects.
		/// </summary>
		public static string GetResourceFromPath (string path) => TextUtils.RemoveSuffix(path, ".asset");
		public static bool IsTextAssetPath (string path) => ! String.IsNullOrEmpty(path) && (path.EndsWith(".txt") || path.EndsWith(".json") || path.EndsWith(".atlas"));
		public static bool IsTexturePath (string path) => ! String.IsNullOrEmpty(path) && path.EndsWith(".asset");
		/// <summary>
		/// Checks availability by actually loading the resource.
		/// </summary>
		public static bool IsTextureAvailable (string path) => GetTextureFromPath(path) != null;
		/// <summary>
		/// A missing resource stays null. A resource that is not a Texture2D makes the cast throw.
		/// </summary>
		public static Texture2D GetTextureFromPath (string path) => (Texture2D) Resources.Load(GetResourceFromPath(path));
		/// <summary>
		/// isResult wins over isFirstScreen. Example: isFirstScreen alone gives
		/// "Thumbnails/tn_first_screen.asset", and neither flag gives
		/// "Thumbnails/&lt;alias&gt;.asset".
		/// </summary>
		public static string GetThumbnailResourcePath (string thumbnailAlias, bool isResult = false, bool isFirstScreen = false) {
			string aThumb = isResult ? "tn_result" : isFirstScreen ? "tn_first_screen" : thumbnailAlias;
			return "Thumbnails/" + aThumb + ".asset";
		}
	}
}
