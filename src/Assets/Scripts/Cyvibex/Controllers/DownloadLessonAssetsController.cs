/*
 * Downloads one lesson's JSON, the alphabet it may need, and its asset zips or individual files,
 * then unzips them into local storage. It shows progress on lesson icons, ends a download that
 * stalls for too long, retries failed attempts and sends analytics events. InitializeDownload adds
 * a registry entry and creates one controller on a child of tempObj; Init then starts
 * DoDownloadAndRetry, and Update drives the progress bar and the timeout every frame.
 * DownloadFinished, DownloadFailed and Cancel end in Deinit, which removes the registry entry and
 * destroys the object. The static jobsRegistry holds a priority for each job, and lower-priority
 * controllers are paused through Pause. A separate static coroutine downloads system lessons one
 * at a time in priority order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.Scenes;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using Dbg = Cyvibex.Utils.Dbg;

namespace Cyvibex.Controllers
{
  /// <summary>
  /// Each instance serves one lesson (number plus language) and lives on its own GameObject under
  /// tempObj, which is what the static lookups below search.
  /// </summary>
  public class DownloadLessonAssetsController : CyvibexController
  {
    // size estimations: tablet-large.png is 325KB. tablet.png 180KB
    const long	largestTotalSize	= 50 * (1024*1024);	// 50MB
    /// <summary>
    /// Guessed byte size used as currentSize for the JSON, the alphabet JSON and each individually
    /// streamed file, whose real sizes are not known before download.
    /// </summary>
    const long	largestJsonSize		= 200 * (1024);		// 0.2MB
    /// <summary>
    /// currentSize is the expected byte size of the request in flight; downloadedSize counts real
    /// bytes received; downloadedSize4Progress counts the expected sizes of finished requests, so
    /// the bar moves in the same units as totalSize.
    /// </summary>
    long	currentSize, downloadedSize, downloadedSize4Progress, totalSize;
    float	totalProgress;
    Lesson	lesson;
    /// <summary>
    /// downloadCancelled stops this instance only. The static cancelAll stops the system-lesson
    /// loop. downloadPaused holds work between files, and downloadPausedWithCancelWWW lets
    /// GetFromWWW drop the request in flight.
    /// </summary>
    bool	downloadCancelled			= false;
    static bool cancelAll		= false;
    bool	downloadPaused			= false;
    bool	downloadPausedWithCancelWWW = false;
    public string forDebugStr				= "";

    /// <summary>
    /// One request at a time is shared by all coroutines of this instance; Update reads its
    /// progress, and StopDownload disposes it.
    /// </summary>
    WWW		www							= null;

    /// <summary>
    /// While false, UpdateTimeout keeps resetting its stall clock, so time spent between requests
    /// never counts as a stall.
    /// </summary>
    bool	wwwInProgress				= false;
    /// <summary>
    /// Time marks used by SendAnEvent to compute wall-clock and in-focus wait times for analytics.
    /// </summary>
    float	loadStart, loadStartInFocus, timeSpentInPause, timeSpentWaiting4L1;
    float	prevProgress, progressUpdatedLastTime;
    bool	isBackground;
    bool	isUpdate;
    /// <summary>
    /// Seconds between "assetsDownloadProgress" events; it doubles after each one, so events go out
    /// at about 17, 51 and 119 seconds into the download.
    /// </summary>
    float	progressReportingFrequency	= 17;

    // NOTE: hotfix, if multiple controllers for this lesson exist (due to user navigation), iconController might not be set for the one.
    public LessonIconController     customIconController		= null;
    /// <summary>
    /// Icons that show this download; may stay null, and every use checks for that.
    /// </summary>
    LessonIconController[]          iconControllers				= null;
    bool	isAlphabetDownloading	= false;
    int		filesStartedCount		= 0;
    int		filesFinishedCount		= 0;
    /// <summary>
    /// Frame timing statistics that SendAnEvent reports as fps and the longest frame.
    /// </summary>
    float	maxIntervalBetweenUpdates = 0, prevUpdateTime = 0;
    int		updateFrames			= 0;
    float 	prevProgressUpdateTime	= 0;
    long	totalDownloadedBytes		= 0;
    long	totalDownloadedImagesBytes	= 0;
    long	totalDownloadedAudioLocBytes= 0;
    long	totalDownloadedFilesBytes	= 0;
    /// <summary>
    /// Created anew for each DoDownloadAndRetry run and used by every zip that run unzips.
    /// </summary>
    Unzipper unzipper					= null;
    /// <summary>
    /// Reset to "good" at the start of each attempt and overwritten by the first failure, which
    /// ends up as the reason text in the failed event.
    /// </summary>
    string	failureReason				= "good";
    string	failureHttpError			= "";
    bool	downloadOrUnzipFailed		= false;
    bool	lowMemoryWarning			= false;
    Alphabet alphabet;
    /// <summary>
    /// The retry loop variable is kept in a field, because DownloadFilesList, DownloadAndUnzip and
    /// DoDownload change their behaviour on attempts after the first.
    /// </summary>
    int		retryCount					= 0;
    bool	shouldRetry					= false;
    string	retryReason					= "";
    /// <summary>
    /// When set, the next DoDownload adds retryCount to the JSON timestamp, so that attempt
    /// requests a different URL.
    /// </summary>
    bool	mayNeedNewerJson			= false;

    /// <summary>
    /// Counters and names of individually streamed files; the first five names go into the
    /// statistics.
    /// </summary>
    int		individualFiles_Missing		= 0;
    int		individualFiles_Downloaded	= 0;
    List<string> individualFiles_List	= null;

    /// <summary>
    /// How many zips came back with a Last-Modified time more than 12 seconds away from the
    /// expected timestamp.
    /// </summary>
    int		lastModTimeIncorrect		= 0;
    bool	runTests					= false;

    /// <summary>
    /// Called with lesson number, language and success; DownloadFinished and DownloadFailed call
    /// it, Cancel does not.
    /// </summary>
    System.Action<int, string, bool> OnFinished		= null;

    // --------------------------------
    // downloads job queues registry

    struct DownloadJob {
      public int lessonNumber;
      public string language;
      public ulong ts;
      public Lesson.AssetType type;
      public int priority;
      /// <summary>
      /// Null from AddJobToRegistry until AttachControllerToJob sets it;
      /// RefreshPauseStateForAllControllers skips entries without a controller.
      /// </summary>
      public DownloadLessonAssetsController ctrl;
    }

    /// <summary>
    /// Priorities from highest to lowest. A job's pause level is the highest registered priority
    /// minus its own: with a lesson (0) and a music scene (-2) registered, the music job gets level
    /// 2 and its request is dropped.
    /// </summary>
    public const int MaxPriority	=  2;
    public const int MinPriority	= -3;
    public const int LessonPriority	=  0;
    public const int SystemScenesPriority	= -1;
    public const int MusicScenePriority		= -2;

    /// <summary>
    /// One entry per lesson, keyed by GetHashForAsset with the jsonFile type, so each server,
    /// lesson number and language has at most one job.
    /// </summary>
    static Dictionary<string, DownloadJob> jobsRegistry		= new Dictionary<string, DownloadJob>();
    /// <summary>
    /// Forwarded by SystemLessonsDownloaderCallback each time a system lesson ends.
    /// </summary>
    static System.Action<int, string, bool, bool> sysLessonDownloadedCallback;
    /// <summary>
    /// Number of the system lesson that reported last; SystemLessonsDownloader polls it to know
    /// when to move on.
    /// </summary>
    static int sysLessonNumberLastDownloaded				= 0;

    public static bool isSysLessonsDownloadInProgress	= false;
    /// <summary>
    /// Runs on mainScript, not on a controller, so it outlives the controller objects it creates
    /// and CancelAllDownloads can stop it.
    /// </summary>
    static Coroutine sysLessonDownloaderCoroutine		= null;

    void Update () {
      // Skipped until DoDownload sets totalSize; after cancellation the bar and the timeout are
      // left alone.
      if (!downloadCancelled && totalSize > 0) {
        // Bytes of the request in flight are estimated as its fraction done times its expected
        // size, because WWW gives only a fraction. With no request, the estimate is 0.
        long progressBytes =
          (long)((www == null || www.progress < 0) ? 0 : www.progress * currentSize);
        // Real bytes so far plus the estimate; the statistics report this as downloaded_MB.
        totalDownloadedBytes = progressBytes + downloadedSize;

        // Do not let bar stay way too long on 97%. Progress 1.0 is achieved
        // only when the files are downloaded *and* unzipped
        long progressBytesBar2 = progressBytes + downloadedSize4Progress;
        // Growth past 97% is slowed to a fifth, because unzipping still follows. With totalSize
        // 1000 and 1020 counted, the bar shows 970 + 50*0.2 = 980, which is 98%.
        if (progressBytesBar2 > totalSize*0.97f)
          progressBytesBar2 =
            (long)(totalSize*0.97f + (progressBytesBar2 - totalSize*0.97f)*0.2f);
        totalProgress = (float)progressBytesBar2 / totalSize;
        float progress = totalProgress*100;
        if (progress > 100)
          progress = 100;
        if (progress < 0)
          progress = 0;

        // Frame count and longest gap between frames feed the fps and maxFrameTime_ms statistics.
        updateFrames++;
        float cur = Time.realtimeSinceStartup;
        float interval = cur - prevUpdateTime;
        prevUpdateTime = cur;
        if (maxIntervalBetweenUpdates < interval)
          maxIntervalBetweenUpdates = interval;

        // Pause time is added only while paused with no request active, and SendAnEvent subtracts
        // it from the in-focus time.
        if (!wwwInProgress && downloadPaused) {
          timeSpentInPause += interval;
        }

        if ((cur - prevProgressUpdateTime) > progressReportingFrequency) {
          progressReportingFrequency *= 2;
          prevProgressUpdateTime = cur;
          SendAnEvent("assetsDownloadProgress", "progress");
        }

        // The bar is updated before the timeout check, so a failure from UpdateTimeout resets the
        // icons last.
        UpdateProgress(progress);
        UpdateTimeout(progress);
      }
    }

    /// <summary>
    /// Searches tempObj's children for the first controller with the lesson's number and language;
    /// returns null when none is found or tempObj is null.
    /// </summary>
    public static DownloadLessonAssetsController GetForLessonNumber(Lesson lesson) {
      DownloadLessonAssetsController res = null;
      if (tempObj != null) {
        for (int i = 0; i < tempObj.transform.childCount; i++) {
          GameObject childGo = tempObj.transform.GetChild(i).gameObject;
          if (childGo != null) {
            DownloadLessonAssetsController controller = childGo.GetComponent<DownloadLessonAssetsController>();
            if (controller != null && controller.LessonNumber == lesson.number &&
              controller.LessonLanguage == lesson.language)
            {
              res = controller;
              break;
            }
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Sets lesson before anything else, because GetIconController and the coroutine read it. A
    /// null lesson returns before any download starts.
    /// </summary>
    void Init(Lesson lesson_, bool isBackground_ = false, bool isUpdate_ = false,
      System.Action<int, string, bool> OnFinishedCallback = null)
    {
      lesson = lesson_;
      isBackground = isBackground_;
      isUpdate = isUpdate_;
      if (lesson == null) {
        Debug.LogWarning("Trying to download stuff, but lesson is null, quitting.");
        return;
      }
      // Icons are resolved before the coroutine starts, because its first step may already set
      // them to BeingDownloaded.
      GetIconController();
      // Assigned before StartCoroutine, so the callback is in place even for parts of the
      // coroutine that run during this call.
      OnFinished = OnFinishedCallback;
      StartCoroutine(DoDownloadAndRetry());

      // Only foreground downloads of ordinary lessons may prompt about clearing stored assets.
      if (!isBackground && !lesson.isSystem && !lesson.isSynthetic) {
        ClearAssets.CheckIfNeedAskClearAssets();
      }
    }

    /// <summary>
    /// Removing the registry entry first lets RefreshPauseStateForAllControllers resume
    /// lower-priority jobs. Destroying the object then ends this controller's coroutines.
    /// </summary>
    private void Deinit() {
      RemoveJobFromRegistry(lesson);
      Destroy(gameObject);
    }

    /// <summary>
    /// Picks the icons to update, in order: the custom icon if it shows this lesson, else the home
    /// scene's icons for the lesson. If that leaves nothing usable, it tries the lesson scene's
    /// additional panel or the lessons group.
    /// </summary>
    private void GetIconController() {
      if (customIconController != null) {
        if (customIconController.Lesson != null &&
            lesson.number == customIconController.Lesson.number &&
            lesson.language == customIconController.Lesson.language)
        {
          iconControllers = new LessonIconController[]{ customIconController };
        }
      } else {
        iconControllers = HomeScene.GetLessonIconControllers(lesson);
      }

      // fallback: that is how previous implementation worked
      if (iconControllers == null || iconControllers.Length < 1 ||
        iconControllers[0] == null)
      {
        LessonIconController ctrl;
        if (CyvibexController._LessonScene != null) {
          ctrl = AdditionalLessonPanel.iconController;
          if (ctrl != null && ctrl.Lesson != null &&
              lesson.number == ctrl.Lesson.number && lesson.language == ctrl.Lesson.language)
          {
            iconControllers = new LessonIconController[]{ ctrl };
          }
        } else if (LessonsGroup.IsInstance) {
          ctrl = LessonsGroup.Instance.GetLessonIconController(lesson);
          if (ctrl != null) {
            iconControllers = new LessonIconController[]{ ctrl };
          }
        }
      }
    }

    /// <summary>
    /// Marks the lesson as not downloaded and sets the flag every loop checks. The request is
    /// disposed only when it is below 99% and has no error.
    /// </summary>
    void StopDownload() {
      lesson.WasDownloaded = false;
      downloadCancelled = true;
      if (www != null) {
        wwwInProgress = false;
        if (www.progress < 0.99f && string.IsNullOrEmpty(www.error))
          www.Dispose();
        www = null;
      }
      // Icons go back to NeedDownload, and progress -1 goes to the bar and the timeout;
      // UpdateTimeout treats a negative value as progress and resets its clock.
      if (iconControllers != null)
        foreach (LessonIconController ctrl in iconControllers)
          if (ctrl != null)
            ctrl.SetStatus(LessonIconController.Status.NeedDownload);
      UpdateProgress(-1);
      UpdateTimeout(-1);
    }

    /// <summary>
    /// Order matters: stop the network work, send the cancelled event with its reason, then remove
    /// the registry entry and destroy the object. OnFinished is not called.
    /// </summary>
    public void Cancel(string reason = "") {
      StopDownload ();
      DownloadCancelled (reason);
      Deinit ();
    }

    /// <summary>
    /// Level 0 resumes, level 1 holds work between files, and level 2 or more also lets GetFromWWW
    /// drop the request in flight. The level comes from RefreshPauseStateForAllControllers.
    /// </summary>
    public void Pause(int pauseLevel) {
      bool pause = pauseLevel > 0;
      bool pauseWithCancel = pauseLevel > 1;
      bool changed = pause != downloadPaused || pauseWithCancel != downloadPausedWithCancelWWW;
      if (changed) {
        Cyvibex.Utils.Dbg.Log("Lesson#" + lesson.number.ToString() + " download is " +
          (pause ? (pauseWithCancel ? "pausedWithCancel" : "paused") : "unpaused"), Color.magenta);
      }

      downloadPaused = pause;
      downloadPausedWithCancelWWW = pauseWithCancel;
    }

    /// <summary>
    /// When downloading lesson for background purposes,
    /// icon controller is tracked as “additional icon controller”
    /// and should be added by this method for proper download tracking
    /// </summary>
    /// <param name="ctrl"></param>
    public void AddNewIconController(LessonIconController ctrl) {
      // Appends only when iconControllers already exists; if no icon was found at Init, the new
      // one is ignored. A new array is built each time.
      if (ctrl != null && iconControllers != null) {
        List<LessonIconController> lst = new List<LessonIconController>();
        lst.AddRange(iconControllers);
        lst.Add(ctrl);
        iconControllers = lst.ToArray();
      }
    }

    public int LessonNumber {
      get { return lesson.number; }
    }

    public string LessonLanguage {
      get { return lesson.language; }
    }

    /// <summary>
    /// Converts the Last-Modified header of the finished request to Unix seconds in UTC; returns 0
    /// if the header is absent. DateTime.Parse throws on text it cannot read. The ts argument is
    /// used only in the log line.
    /// </summary>
    ulong GetLastModifiedFromResponseHeader(ulong ts) {
      ulong res = 0;
      if (www.responseHeaders.ContainsKey("Last-Modified")) {
        string headerStr = "";
        www.responseHeaders.TryGetValue("Last-Modified", out headerStr);
        DateTime date = DateTime.Parse(headerStr).ToUniversalTime();
        res = (ulong)date.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        if (retryCount > 0)
          Cyvibex.Utils.Dbg.Log("Last-Modified = " + headerStr + " dataTime=" +
            date.ToString() + " lmts=" + res.ToString() + " ts=" + ts.ToString() + " diff=" + Mathf.Abs((long)ts - (long)res).ToString(), Color.green);
      }

      return res;
    }

    /// <summary>
    /// Polls the request about every 16.5 ms until it is done or cancelled. While paused with
    /// cancel, it decides whether to drop the request and start it again once the pause is lifted.
    /// </summary>
    IEnumerator GetFromWWW(string url) {
      bool runTest = runTests;
      int testLogCnt = 0;
      int progressMeasurementCnt = 0;
      bool test = runTest;
      float progressAtPause = 0;
      wwwInProgress = true;
      www = new WWW(url);
      while (www != null && !www.isDone && !downloadCancelled) {
        // In test mode, the first poll past 10% takes this branch once, which forces one drop and
        // restart; test is cleared after that.
        if (downloadPausedWithCancelWWW || (test && www.progress > 0.1f)) {
          float progress = www.progress;
          // The first poll of a pause records the starting progress. Speed is the gain per polling
          // interval, as a fraction of the file.
          if (progressMeasurementCnt++ <= 0)
            progressAtPause = progress;
          float speed = (progress - progressAtPause)/(0.0165f*(progressMeasurementCnt + 0.1f));
          // A request under 30% is dropped at once. Otherwise it is dropped after the eighth poll
          // if it is slow: from 0.50 to 0.51 gives 0.01/(0.0165*8.1) ≈ 0.075, below 0.1, so it is
          // dropped. Reaching 0.60 gives about 0.75, so it keeps downloading.
          if ((progress < 0.3 || (progressMeasurementCnt > 7 && speed < 0.1f)) || test) {
            Cyvibex.Utils.Dbg.Log("cancelling download of " + Storage.GetFileName(url), Color.yellow);

            wwwInProgress = false;
            www.Dispose();
            www = null;

            // A dropped request is not resumed; after the pause it starts again from zero, so
            // Update's estimate for it falls back as well.
            while (downloadPausedWithCancelWWW && !downloadCancelled) {
              yield return new WaitForSeconds(0.0165f);
            }

            // Leaving here leaves www null; callers check for null before reading a result.
            if (downloadCancelled) {
              break;
            }

            wwwInProgress = true;
            www = new WWW(url);
            Cyvibex.Utils.Dbg.Log("restarting download of " + Storage.GetFileName(url), Color.yellow);
          }
          test = false;
        } else {
          // The speed measurement starts over at the next pause.
          progressMeasurementCnt = 0;
        }

        if (runTest) {
          if (testLogCnt++ % 25 == 0) {
            Cyvibex.Utils.Dbg.Log("www progress = " + (www.progress*100));
          }
        }

        if (downloadCancelled) {
          break;
        } else {
          yield return new WaitForSeconds(0.0165f);
        }
      }
      wwwInProgress = false;
    }

    /// <summary>
    /// Downloads the listed files one after another and writes each to its storage path. A missing
    /// file (404) is recorded and skipped; any other error stops the list and sets
    /// downloadOrUnzipFailed.
    /// </summary>
    IEnumerator DownloadFilesList(List<string> list) {
      // Reset so the flag describes only this list when the caller checks it afterwards.
      downloadOrUnzipFailed = false;

      // rough estimate
      individualFiles_Missing += list.Count;

      foreach (string path in list) {
        while (downloadPaused) {
          yield return new WaitForSeconds(0.15f);
        }
        // The name is recorded before the cancel and empty-path checks, so a file that is never
        // fetched can still appear in the statistics.
        individualFiles_List.Add(Storage.GetFileName(path));
        
        if (downloadCancelled)
          break;
        // An empty path ends the list, not just this entry.
        if (string.IsNullOrEmpty(path)) {
          break;
        }

        // Every file URL carries the lesson JSON's timestamp (asset slot 0), not a timestamp of
        // its own asset type.
        ulong ts = lesson.assetsMeta[0].remoteTs;
        string url = Storage.GetUrlFromPathWithFileTimestamp(path, ts);

        if (retryCount > 0) {
          Cyvibex.Utils.Dbg.Log("DownloadFilesList: downloading " + "“" + url + "”.", Color.red);
        }

        filesStartedCount++;

        // The expected size is a guess; when the file ends, the guess is credited to the bar and
        // the real byte count to the statistics.
        currentSize = largestJsonSize;

        yield return StartCoroutine(GetFromWWW(url));

        if (downloadCancelled)
          break;
    
        if (www != null && www.isDone && string.IsNullOrEmpty(www.error)) {
          Storage.WriteBinaryBytes(path, www.bytes);
          int bytesDownloaded = www.bytesDownloaded;
          Debug.Log("Finished downloading " + path + ", size " +
            (bytesDownloaded/1024f).ToString("f1") + "KB.");

          downloadedSize += bytesDownloaded;
          totalDownloadedFilesBytes += bytesDownloaded;
          downloadedSize4Progress += currentSize;
          currentSize = 0;
          filesFinishedCount++;
          individualFiles_Downloaded++;
          // Null clears any error stored for this file and timestamp after an earlier failure.
          Settings.SetHttpErrorForAsset(path, ts, null);
        } else if (www != null && www.error.Contains("404 Not Found")) {
          // a file missing on server is something we can handle
          Debug.Log("For file " + path + " server returned www error:" + www.error + "; will continue");
          // downloadOrUnzipFailed is left unchanged, so a list with only 404s still counts as
          // success to the caller.
          Settings.SetHttpErrorForAsset(path, ts, www.error);
        } else {
          Debug.Log("finished downloading: for file " + path + " www error:" + www.error);
          failureReason = "Error downloading " + path;
          failureHttpError = www != null ? www.error : "www null";
          downloadOrUnzipFailed = true;
          break;
        }
      }
    }

    /// <summary>
    /// Looks up path, name and size for the type's asset slot, then downloads and unzips. After a
    /// successful image or icon download it runs the y7 image step.
    /// </summary>
    IEnumerator DownloadAndUnzip(Lesson.AssetType type) {
      int typeIndex = (int)type;
      string path = lesson.assetsMeta[typeIndex].path;
      string zipName = lesson.assetsMeta[typeIndex].name;
      long zipSize = lesson.assetsMeta[typeIndex].size;
      yield return StartCoroutine(DownloadAndUnzip(path, zipName, this.lesson.assetsMeta[typeIndex].size, type));

      if ((type == Lesson.AssetType.imagesZip || type == Lesson.AssetType.imagesLocalizedZip || type == Lesson.AssetType.iconFile ) && !downloadOrUnzipFailed) {
        yield return StartCoroutine(CorrectY7imagesIe());
      }
    }

    /// <summary>
    /// For each name in the lesson's y7 list, it finds the unzipped file by name and either fetches
    /// its y7 variant from the server or resizes the local copy. It waits for each file before
    /// going on. With the enableY7 flag off, it only resets the lesson's y7 setting from 1 to 0.
    /// </summary>
    IEnumerator CorrectY7imagesIe() {
      var lessonImgL = lesson.imageY7List;
      if (lessonImgL == null) {
        yield break;
      }
      int i = 0;
      if (Features.HasFlag("enableY7")) {
        while (i < lessonImgL.Length) {
          bool isDownloaded;
          string filePath = string.Empty;
          // A name carrying the y7 marker is changed in place in the lesson's array to the plain
          // name, so a later run sees it as plain.
          bool isY7 = lessonImgL[i].IndexOf("_y7.") > -1;
          if (isY7) {
            lessonImgL[i] = lessonImgL[i].Replace("_y7.", ".");
          }
          foreach (var item in Unzipper.filePathsLst) {
            if (Path.GetFileName(item) == lessonImgL[i]) {
              filePath = item;
              break;
            }
          }

          // Names that match no unzipped file are skipped without touching the y7 setting.
          if (filePath.Length > 0) {
            filePath = "/" + filePath;
            if (!isY7) {
              isDownloaded = false;
              DownloadScript dScript = DownloadScript.InstantiateDownload(1);
              // Builds the y7 source: "_y7" goes before the extension, and the file's parent
              // folder is replaced by "y7". "/a/b/img.png" becomes "/a/b/img_y7.png", then
              // "/a/y7/img_y7.png", using the last two '/' positions.
              var fileSource = filePath.IndexOf(".jpg") == -1 ? filePath.Replace(".png", "_y7.png") : filePath.Replace(".jpg", "_y7.jpg");
              int idx = fileSource.LastIndexOf('/');
              int idx2 = fileSource.LastIndexOf('/', idx-1);
              string fileSourceRurl = fileSource.Substring(0, idx2+1) + "y7"+fileSource.Substring(idx);

              // On success the downloaded bytes replace the local file; on a null result the local
              // image is resized instead. Either way the flag releases the wait below.
              dScript.StartDownloadBytes(Storage.GetUrlFromPathNoCache(fileSourceRurl), (byte[] bytes) => {
                if (bytes != null) {
                  Storage.WriteBytes(filePath, bytes, false);
                } else {
                    Storage.GetLocalImageFileAndResize(filePath, null, false);
                }
                isDownloaded = true;
              });

              // One frame per check, so the y7 files of a zip are handled one at a time.
              while (!isDownloaded) {
                yield return null;
              }
            } else {
              Storage.GetLocalImageFileAndResize(filePath, null, false);
            }

            // The y7 entry keyed "l" plus the lesson number is passed 1 only when reading it with
            // default -1 gives less than 1.
            if (Settings.IntValueForKey("y7", "l" + lesson.number.ToString(), -1) < 1) {
              Settings.IntValueForKey("y7", "l" + lesson.number.ToString(), 1);
            }
          }

          i++;
        }
      } else {
        if (Settings.IntValueForKey("y7", "l" + lesson.number.ToString(), -1) == 1) {
          Settings.IntValueForKey("y7", "l" + lesson.number.ToString(), 0);
        }
      }
    }

    /// <summary>
    /// Downloads one zip, checks its Last-Modified time, unzips it into Storage.directory and
    /// updates the asset type's state. Any failure sets downloadOrUnzipFailed and failureReason for
    /// the caller.
    /// </summary>
    IEnumerator DownloadAndUnzip(string path, string zipName, long zipSize, Lesson.AssetType type) {
      int typeIndex = (int)type;
      // Reset first, so an early exit (cancelled, or no name or size) reports success.
      downloadOrUnzipFailed = false;
      if (downloadCancelled)
        yield break;
      bool isAlphabetZip = type == Lesson.AssetType.alphabetImagesZip;

      if (!string.IsNullOrEmpty(zipName) && zipSize > 0) {
        // The alphabet zip does not wait for a pause, so one lesson's pause does not hold up an
        // alphabet that other lessons of the language may need.
        if (!isAlphabetZip) {
          while (downloadPaused) {
            yield return new WaitForSeconds(0.15f);
          }
        }

        ulong ts = isAlphabetZip ? Alphabet.getRemoteZipTs() : lesson.assetsMeta[typeIndex].remoteTs;
        string url = Storage.GetUrlFromPathWithFileTimestamp(path + zipName, ts);
        Debug.Log ("Downloading “" + url + "”.");
        filesStartedCount++;

        // While set, isAlphabetDownloadingForLanguage makes other controllers of this language
        // skip the same alphabet zip.
        if (isAlphabetZip)
          isAlphabetDownloading = true;
        currentSize = zipSize;

        yield return StartCoroutine (GetFromWWW (url));

        if (!downloadCancelled) {
          if (www != null && www.isDone && string.IsNullOrEmpty(www.error)) {
            int bytesDownloaded = www.bytesDownloaded;
            downloadedSize += bytesDownloaded;
            if (type == Lesson.AssetType.imagesZip)
              totalDownloadedImagesBytes += bytesDownloaded;
            if (type == Lesson.AssetType.audiosLocalizedZip)
              totalDownloadedAudioLocBytes += bytesDownloaded;
            // The bar is credited with the expected zip size, while downloadedSize gets the real
            // bytes.
            downloadedSize4Progress += currentSize;
            currentSize = 0;
            
            ulong lmts = GetLastModifiedFromResponseHeader(ts);
            lesson.assetsMeta[typeIndex].lastModTs = lmts;

            // A gap over 12 seconds between the timestamp asked for and Last-Modified counts as a
            // mismatch. For example ts 1000 and Last-Modified 1020 give 20. A missing header gives
            // 0, so the gap is the whole timestamp.
            int tsDiff = Mathf.Abs((int)lmts - (int)ts);
            bool mayStillNeedUpdate = false;
            if (tsDiff > 12) {
              string errMsg = ts.ToString() + "-" + lmts.ToString() + "=" + tsDiff.ToString() + "!! for " + url;
              Dbg.SendEventOnWarning("Json-LastMod > X ts", zipName, type.ToString(), lesson.language,
                lesson.number, 0, errMsg, true);
              mayNeedNewerJson = true;
              // Only on the first attempt does a mismatch leave the type flagged for update after
              // a successful unzip; later attempts accept it.
              mayStillNeedUpdate = (retryCount < 1);
              lastModTimeIncorrect++;
            }

            // Unzips the bytes still held by www, so www must not be replaced before this
            // finishes.
            yield return StartCoroutine (unzipper.UnzipAsync (www.bytes, Storage.directory));

            if (!unzipper.result) {
              failureReason = "Error unzipping " + zipName;
              Dbg.SendEventOnWarning("Error unzipping", zipName, type.ToString(), lesson.language,
                lesson.number, www.bytes.Length, Unzipper.errTxt, true);
              downloadOrUnzipFailed = true;
            } else {
              filesFinishedCount++;

              if (type != Lesson.AssetType.alphabetImagesZip) {
                // Lesson assets are marked fully downloaded. The alphabet instead checks its local
                // images to decide whether it still needs an update.
                lesson.AssetTypeFullyDownloaded(type);
              } else {
                alphabet.NeedAssetsUpdate = !alphabet.CheckAllLocalImages();
              }

              // Applied after the type is marked fully downloaded, so a timestamp mismatch on the
              // first attempt sets the flag again.
              lesson.AssetTypeSetNeedsUpdate(type, mayStillNeedUpdate);
            }
          } else {
            Debug.Log("finished downloading: for file " + zipName + " www error:" + www.error);
            failureReason = "Error downloading " + zipName;
            failureHttpError = www != null ? www.error : "www null";
            downloadOrUnzipFailed = true;
          }
        }

        if (isAlphabetZip)
          isAlphabetDownloading = false;
      }
    }

    /// <summary>
    /// Runs up to three attempts of DoDownload, or two when the lesson is not set to download by
    /// zips. It stops at the first attempt that does not ask for a retry, and fails the download if
    /// the last one still does.
    /// </summary>
    IEnumerator DoDownloadAndRetry() {
      float tL1 = Time.realtimeSinceStartup;
      // Wait for L1, if we're already updating one, or start L1 itself, if
      // L1 is being treated as a lesson
      while (CyvibexController.mainScript.isUpdatingL1(lesson.language) && !downloadCancelled) {
        yield return new WaitForSeconds(0.1f);
        if (Time.realtimeSinceStartup - tL1 > 10)
          break;
      }

      float now = Time.realtimeSinceStartup;
      timeSpentWaiting4L1 = (now - tL1) > 0.04f ? (now - tL1) : 0f;

      loadStart = now;
      // App is not downloading anything while it isn't focused; we shouldn't count this time
      loadStartInFocus = Main.AppTimeActive();
      prevProgressUpdateTime = now;
      prevUpdateTime = now;

      // Per-download statistics are reset once here, not per attempt, so they add up across
      // retries.
      individualFiles_Missing = 0;
      individualFiles_Downloaded = 0;
      individualFiles_List = new List<string>();
      lastModTimeIncorrect = 0;

      Main.DownloadsStarted(lesson);

      SendAnEvent("assetsStartedDownload", "start", false);

      unzipper = new Unzipper();

      if (iconControllers != null) {
        foreach (LessonIconController ctrl in iconControllers)
          if (ctrl != null)
            ctrl.SetStatus(LessonIconController.Status.BeingDownloaded);
      }

      bool avoidZips = lesson.downloadMethod != Lesson.DownloadMethod.zips;
      // A successful attempt ends in DownloadFinished and a failed one sets shouldRetry; either
      // way the loop's check decides. On success the object is already queued for destruction.
      for (retryCount = 0; retryCount < (avoidZips ? 2 : 3); retryCount++) {
        if (shouldRetry)
          Dbg.Log("Download retry #" + retryCount.ToString() + " for lesson #" +
            lesson.number.ToString() + ", reason:<" + retryReason +">", Color.cyan);

        shouldRetry = false;
        yield return StartCoroutine(DoDownload(avoidZips, retryCount > 0));

        if (downloadCancelled || !shouldRetry) {
          break;
        }
      }

      // Reached only when the last attempt still asked for a retry. totalDownloadedBytes drops the
      // estimate for any unfinished request and keeps only bytes actually received.
      if (!downloadCancelled && shouldRetry) {
        totalDownloadedBytes = downloadedSize;
        DownloadFailed(failureReason + ", lesson_" + lesson.number);
      }
    }

    /// <summary>
    /// Checks whether all files of an asset type are present, sets its needsUpdate flag to match,
    /// and downloads the missing files one by one when fewer than threshold are missing. Only
    /// primary types collect a list of missing files.
    /// </summary>
    IEnumerator CheckAllFilesAndDownloadMissing(Lesson.AssetType type, int threshold) {
      List<string> missingFilesList =
        lesson.AssetTypeIsPrimary(type) ? new List<string>() : null;
      // determines if asset should be skipped basing on other versions loaded for this asset type
      bool presenceValid = lesson.AreAllFilesForAssetTypePresent(type, missingFilesList);
      bool mustUpdate = !presenceValid;
      lesson.AssetTypeSetNeedsUpdate(type, mustUpdate, true);
      if (mustUpdate && missingFilesList != null && missingFilesList.Count > 0) {
        // With threshold 4, three missing files are fetched here while five leave the type
        // flagged, so its zip is downloaded later.
        if (missingFilesList.Count < threshold) {
          Dbg.Log("Missing few files (" + missingFilesList.Count + "), will download them right now", Color.yellow);
          yield return StartCoroutine(DownloadFilesList(missingFilesList));
          // at this point we only attempt a recheck in case if some files were really downloaded
          lesson.AssetTypeSetNeedsUpdate(type, downloadOrUnzipFailed, true);

          if (!downloadOrUnzipFailed) {
            presenceValid = lesson.AreAllFilesForAssetTypePresent(type);
            mustUpdate = !presenceValid;
            lesson.AssetTypeSetNeedsUpdate(type, mustUpdate, true);
          }
        } else {
          Dbg.Log("Missing many files (" + missingFilesList.Count + "), so will download ZIP", Color.yellow);
        }
      }      
    }

    /// <summary>
    /// One attempt: fetch and parse the lesson JSON, mark which asset types need updating, fetch
    /// the alphabet JSON if needed, size the job, warn about low disk space, then download the
    /// alphabet zip and each flagged zip, and check primary files again. Any failure sets
    /// shouldRetry and returns for the retry loop to handle.
    /// </summary>
    IEnumerator DoDownload(bool avoidZips = false, bool isRetrying = false) {
      currentSize = 0;
      downloadedSize = 0;
      totalDownloadedBytes = 0;
      totalDownloadedImagesBytes = 0;
      totalDownloadedAudioLocBytes = 0;
      totalDownloadedFilesBytes = 0;
      downloadedSize4Progress = 1600;
      totalSize = largestTotalSize;
      alphabet = null;
      UpdateProgress(0);
      UpdateTimeout(-1);

      // Order in which the zips are checked and downloaded; primaryZipsList holds the types whose
      // files are checked again after download.
      List<Lesson.AssetType> zipsList = new List<Lesson.AssetType> {
        Lesson.AssetType.imagesZip,
        Lesson.AssetType.imagesLocalizedZip,
        Lesson.AssetType.audiosLocalizedZip,
        Lesson.AssetType.audiosZip,
        Lesson.AssetType.spineAudiosZip,
      };
      List<Lesson.AssetType> primaryZipsList = new List<Lesson.AssetType> {
        Lesson.AssetType.imagesZip,
        Lesson.AssetType.audiosLocalizedZip,
      };

      // Waits 0.05 s before the JSON request starts.
      yield return new WaitForSeconds(0.05f);

      failureReason = "good";
      failureHttpError = "";
      
      ulong ts = lesson.assetsMeta[0].remoteTs;
      // After a timestamp mismatch, the JSON timestamp is raised by the attempt number. Remote ts
      // 5000 on attempt 1 requests 5001.
      ts += (ulong)(mayNeedNewerJson ? retryCount : 0);
      mayNeedNewerJson = false;

      // The first attempt asks for the zipped JSON and unzips its single file; retries request the
      // plain JSON.
      bool tryZip = !isRetrying;

      string url = Storage.GetUrlFromPathWithFileTimestamp(lesson.jsonPath +
        (tryZip ? ".zip" : ""), ts);

      Debug.Log("Downloading lesson_" + lesson.number + " JSON from " +
        "“" + url + "”." );
      if (!downloadCancelled) {
        filesStartedCount++;

        wwwInProgress = true;
        www = new WWW(url);
        
        currentSize = largestJsonSize;

        // Waits for the JSON request directly, without GetFromWWW, so pause-with-cancel does not
        // drop it.
        yield return www;

        wwwInProgress = false;

        if (!downloadCancelled) {
          if (www != null && string.IsNullOrEmpty(www.error)) {
            string dataAsText = tryZip ? Unzipper.UnzipOneFile(www.bytes) : www.text;
            downloadedSize4Progress += currentSize;
            // Invalid text or a failed parse ends the attempt with a retry. The stored copy is
            // written only after the text is valid, but before it is parsed.
            if (!TextUtils.IsJsonStringValid(dataAsText)) {
              failureReason = "Json string not valid! ";
              wwwInProgress = false;
              shouldRetry = true;
              yield break;
            }
            downloadedSize += dataAsText.Length;
            currentSize = 0;
            filesFinishedCount++;
            Storage.WriteString(lesson.jsonPath, dataAsText);

            if (!lesson.UpdateFromJson(dataAsText, Lesson.TaskParsing.NoTaskParsing)) {
              failureReason = "Lesson Json parsing failed!";
              wwwInProgress = false;
              shouldRetry = true;
              yield break;
            }

            long allZipsSize = 0;

            // A lesson that needs an asset update or y7 images forces every zip type to update,
            // but only on the first attempt.
            bool mustUpdate = (lesson.NeedAssetsUpdate || lesson.IsNeedDownloadForY7) && !isRetrying;

            foreach (Lesson.AssetType type in zipsList) {
              // resources downloaded with JSON are having their names overwritten
              // let's force their update if hashes don't match
              if (mustUpdate)
                lesson.AssetTypeSetNeedsUpdate(type, true, true);
              // spine audios does not have files list
              if (type == Lesson.AssetType.spineAudiosZip) {
                // Spine audio has no file list to check, so differing cached and remote timestamps
                // are the only thing that marks it for update.
                var localTs = lesson.assetsMeta[(int)type].cachedTs;
                var remoteTs = lesson.assetsMeta[(int)type].remoteTs;
                if (localTs != remoteTs) {
                  lesson.AssetTypeSetNeedsUpdate(type, true, true);
                }
              }

              // Types that this download method streams file by file are cleared here; only the
              // file check below can flag them again. filesStreamAll clears every type.
              if (lesson.downloadMethod == Lesson.DownloadMethod.filesStreamAll ||
                 (type == Lesson.AssetType.imagesZip && lesson.downloadMethod == Lesson.DownloadMethod.filesStreamImages) ||
                 ((type == Lesson.AssetType.audiosZip || type == Lesson.AssetType.audiosLocalizedZip || type == Lesson.AssetType.spineAudiosZip)
                    && lesson.downloadMethod == Lesson.DownloadMethod.filesStreamAudio))
              {
                lesson.AssetTypeSetNeedsUpdate(type, false, true);
              }

              Lesson.AssetsMeta meta = lesson.assetsMeta[(int)type];
              // A type takes part if it has a zip name and size. Under filesStreamAudio without
              // zips, primary types also take part with no zip info.
              if ((!string.IsNullOrEmpty(meta.name) && meta.size > 0) || (avoidZips &&
                lesson.AssetTypeIsPrimary(type) && lesson.downloadMethod == Lesson.DownloadMethod.filesStreamAudio))
              {
                if (retryCount > 0)
                  Dbg.Log("Lesson#" + lesson.number.ToString() + " asset " + type.ToString() +
                    " needsUpdate=" + meta.needsUpdate.ToString() + ")", Color.red);
                // Files are checked on the disk unless the type is already flagged on a zip first
                // attempt. With zips, fewer than 4 missing files are fetched one by one; without
                // zips, fewer than 70.
                if ((!meta.needsUpdate || retryCount > 0) || avoidZips)
                {
                  // check the state and download missing files
                  int threshold = avoidZips ? (70) : (4);
                  yield return CheckAllFilesAndDownloadMissing(type, threshold);
                  meta = lesson.assetsMeta[(int)type];
                  if (meta.needsUpdate) {
                    Dbg.Log("Lesson#" + lesson.number.ToString() + " asset " + type.ToString() +
                      " needsUpdate=" + meta.needsUpdate.ToString() + " after CheckAllFilesAndDownloadMissing()", Color.cyan);
                  }
                  if (downloadCancelled)
                    break;
                }
                // Only types still flagged after the check add their zip size to the total.
                if (meta.needsUpdate)
                  allZipsSize += meta.size;
              }
            }

            if (downloadCancelled) {
              wwwInProgress = false;
              yield break;
            }

            // The alphabet JSON is fetched only for lessons that need an alphabet; failing to get
            // it ends the attempt with a retry.
            if (lesson.NeedsAlphabet) {
              alphabet = Alphabet.GetByLanguage(lesson.language);
              filesStartedCount++;

              wwwInProgress = true;
              string alphabetPath = Storage.GetAlphabetJsonPath(lesson.language);
              url = Storage.GetUrlFromPathWithFileTimestamp(alphabetPath ?? "", Alphabet.remoteTs);
              Debug.Log ("Downloading alphabet JSON from " + url);
              www = new WWW (url);

              currentSize = largestJsonSize;

              yield return www;
              wwwInProgress = false;
              if (downloadCancelled) {
                yield break;
              }

              if (www != null && string.IsNullOrEmpty(www.error)) {
                filesFinishedCount++;
                string alphabetText = www.text;
                downloadedSize4Progress += currentSize;

                downloadedSize += alphabetText.Length;
                currentSize = 0;
                alphabet.UpdateFromJson(alphabetText);
                Storage.WriteString(alphabetPath, alphabetText);
              }
              else {
                failureReason = "failed downloading alphabet";
                shouldRetry = true;
                yield break;
              }

              if (alphabet.NeedAssetsUpdate)
                allZipsSize += alphabet.imagesZipSize;
            }

            // The real total is the expected size already credited plus every pending zip. The
            // 1600 start, plus 204800 for the JSON, plus 3 MB of zips gives about 3.2 MB.
            totalSize = downloadedSize4Progress + allZipsSize;
          } else {
            failureReason = "Failed to download Json";
            if (tryZip)
              failureReason += " zip";
            failureHttpError = www != null ? www.error : "www null";
            retryReason = failureReason + ":" + failureHttpError;
            wwwInProgress = false;
            shouldRetry = true;
            yield break;
          }

          long freeSpace = Storage.FreeSpace;
          // Warns when free space is known (above 0) and at most 2.5 times the job, such as under
          // 25 MB for a 10 MB job. The download goes on anyway, and the warning is added to
          // events.
          if (freeSpace > 0 && freeSpace <= totalSize*2.5f) {
            DialogM.Show(
              "warning", 
              "", 
              Localization.Translate("LowDiskSpace") + "\n" + Localization.Translate("CleanDiskAndTryAgain"),
              new string[]{ "OK" }, 
              true, 
              false,
              false
            );
            // Any button on the warning opens the clear-cache dialog and then unsubscribes, so the
            // handler runs at most once.
            DialogM.SubscribeToButtonClick(new Action<int>((int n) => { 
              ClearAssets.CreateInstance(objectsTrf).ShowClearCacheDialog();
              DialogM.UnSubscribeToButtonClick();
            }));
            lowMemoryWarning = true;
          }
          
          if (downloadCancelled) {
            wwwInProgress = false;
            yield break;
          }

          if (alphabet != null && alphabet.NeedAssetsUpdate) {
            // Another controller of this language already fetching the alphabet zip means this one
            // skips it instead of downloading it twice.
            if (isAlphabetDownloadingForLanguage(lesson.language)) {
              Debug.Log("Skipping download of Alphabet ZIP for lesson_" + lesson.number +
                " because it's currently being downloaded by another lesson");
            } else {
              yield return StartCoroutine(DownloadAndUnzip("", alphabet.imagesZipPath,
                alphabet.imagesZipSize, Lesson.AssetType.alphabetImagesZip)); // alphabet images are ht,mdpi,xhdpi & not _l
              if (downloadCancelled) {
                wwwInProgress = false;
                yield break;
              }
              if (downloadOrUnzipFailed) {
                shouldRetry = true;
                retryReason = "alphabet dnld or unzip failed";
              }
            }
          }

          // Zips are downloaded in list order; the first failure stops the loop and requests a
          // retry.
          if (!shouldRetry) {
            foreach (Lesson.AssetType type in zipsList) {
              Lesson.AssetsMeta meta = lesson.assetsMeta[(int)type];
              if (meta.size > 0) {
                if (meta.needsUpdate) {
                  yield return StartCoroutine(DownloadAndUnzip(type));
                  if (downloadCancelled) {
                    wwwInProgress = false;
                    yield break;
                  }
                  if (downloadOrUnzipFailed) {
                    shouldRetry = true;
                    retryReason = "dlnd or unzip failed for " + type.ToString();
                    break;
                  }
                }
              }
            }
          }

          // For primary types not flagged, the files on disk are checked again. Any type still
          // flagged asks for another attempt with a newer JSON timestamp, and the missing names
          // are reported once.
          if (!shouldRetry) {
            List<string> missingFiles = new List<string>();
            foreach (Lesson.AssetType type in primaryZipsList) {
              Lesson.AssetsMeta meta = lesson.assetsMeta[(int)type];
              if (meta.size > 0) {
                string reason = "needsUpdate stayed set for " + type.ToString();
                if (!meta.needsUpdate) {
                  meta.needsUpdate =
                    !lesson.AreAllFilesForAssetTypePresent(type, missingFiles, true);
                  lesson.AssetTypeSetNeedsUpdate(type, meta.needsUpdate, true);
                  reason = "needsUpdate set by files presence check for " + type.ToString();
                }
                if (meta.needsUpdate) {
                  mayNeedNewerJson = true;
                  shouldRetry = true;
                  retryReason = reason;
                }
              }
            }
            if (missingFiles.Count > 0) {
              string missingFileNames = "";
              foreach (string missingFile in missingFiles) {
                missingFileNames += Storage.GetFileName(missingFile) + ";";
              }
              Dbg.SendEventOnWarning("missing files after download", Storage.GetFileName(missingFiles[0]),
              "cdn", lesson.language, lesson.number, 0, missingFileNames, true);
            }
          }

          if (shouldRetry) {
            wwwInProgress = false;
            yield break;
          }
        }
      }

      // Also reached when cancelled before the JSON request; the check below then returns before
      // any success handling.
      wwwInProgress = false;

      if (downloadCancelled)
        yield break;

      lesson.WasDownloaded = true;

      // The bar is forced to full, because the estimates may not add up to totalSize exactly.
      downloadedSize4Progress = totalSize;
      totalProgress = 1;

      // This queues the object for destruction, but Unity destroys it only at the end of the
      // frame, so the size bookkeeping below still runs.
      DownloadFinished();

      if (!lesson.isSystem && !lesson.isSynthetic) {
        Lesson.SetLessonSizeToDict(lesson.number, Lesson.LessonAssetsSize(lesson.number));
        Lesson.SaveLessonsSizesDict();
      }

      // If many days have passed since downloading the lesson,
      // it's likely that it's no longer used, so suggest clearing it
      float lessonAttentionMinDays = Main.DaysSinceInstall() > 2 ? 48 : 2; // days without lesson attention to suggest it's safe to delete
      ClearAssets.CheckIfNeedClearLessonAssets(500f, lessonAttentionMinDays);
    }

    /// <summary>
    /// Builds one analytics event from the base fields. With sendStats it adds progress, data rates
    /// and file counters, then network statistics, and it never overwrites a key that is already
    /// there.
    /// </summary>
    void SendAnEvent(string anEvent, string status, bool sendStats = true, string reason = "")
    {
      float waitTime = Time.realtimeSinceStartup - loadStart;

      // Wait time while the app was active since the download started, minus time spent paused
      // with no request; it is reported as waitTimeInFocus.
      float waitInBackgroundTime = Main.AppTimeActive() - loadStartInFocus - timeSpentInPause;

      Dictionary<string, object> aDict = new Dictionary<string, object>() {
        {"lessonID", lesson.number.ToString()},
        {"setLanguage", lesson.language},
        {"isSystem", (lesson.isSystem ? "true" : "false")},
        {"status", status},
        {"isBackground", (isBackground ? "true" : "false")},
        {"isUpdate", (isUpdate ? "true" : "false")},
        {"waitTime", waitTime.ToString("f1")},
        {"waitTimeInFocus", waitInBackgroundTime.ToString("f1")},
        {"waitTimeForL1", timeSpentWaiting4L1.ToString("f1")},
      };

      if (!string.IsNullOrEmpty(lesson.GetBTIdString))
        aDict.Add("btLessonID", lesson.GetBTIdString);

      if (!string.IsNullOrEmpty(reason))
        aDict.Add("reason", reason);

      if (!string.IsNullOrEmpty(failureHttpError))
        aDict.Add("httpErr", failureHttpError);

      if (lowMemoryWarning)
        aDict.Add("lowDiskWarn", "true");

      aDict.Add("diskFreeSpace", (Storage.FreeSpace/(1024*1024.0f)).ToString("f2"));

      if (sendStats) {
        string progress = (totalProgress*100).ToString("f2");
        string downloadedMBytes = (totalDownloadedBytes/(1024*1024.0f)).ToString("f3");

				string downloadedMBytes_Images = (totalDownloadedImagesBytes/(1024*1024.0f)).ToString("f3");
        string downloadedMBytes_AudioLoc = (totalDownloadedAudioLocBytes/(1024*1024.0f)).ToString("f3");
        string downloadedMBytes_Files = (totalDownloadedFilesBytes/(1024*1024.0f)).ToString("f3");

        // Rates are blank for the first 0.1 s. rate_mbps is bits per microsecond: 2,000,000 bytes
        // after 4 s give 16,000,000 / 4,000,000 = 4.000.
        string fps = waitTime < 0.1f ? "" : (updateFrames/waitTime).ToString("f1");
        string maxUpdateInterval = (maxIntervalBetweenUpdates*1000).ToString("f0");
        string rate_mbps = waitTime < 0.1f ? "" : ((totalDownloadedBytes*8)/(waitTime*1000*1000)).ToString("f3");
        // The frame count resets after each statistics event, while waitTime still counts from the
        // start.
        updateFrames = 0;

        Dictionary<string, object> progressDict = new Dictionary<string, object>() {
          {"progress", progress},
          {"downloaded_MB", downloadedMBytes},
          {"downloadedImages_MB", downloadedMBytes_Images},
          {"downloadedAudioLoc_MB", downloadedMBytes_AudioLoc},
          {"downloadedFiles_MB", downloadedMBytes_Files},
          {"fps", fps},
          {"maxFrameTime_ms", maxUpdateInterval},
          {"rate_mbps", rate_mbps},
          {"retries", retryCount},
          {"filesStarted", filesStartedCount},
          {"filesFinished", filesFinishedCount},
        };
        if (lastModTimeIncorrect > 0) {
          progressDict.Add("badLastModTime", lastModTimeIncorrect);
        }
        if (individualFiles_Missing > 0 && !Settings.DeveloperMode) {
          progressDict.Add("indvFilesMissing", individualFiles_Missing);
          progressDict.Add("indivFilesDnld", individualFiles_Downloaded);
          // Lists at most five file names, indvFile1 to indvFile5; the count passes 5 right after
          // the fifth is added.
          int i = 1;
          foreach (var file in individualFiles_List) {
            progressDict.Add("indvFile"+(i++).ToString(), file);
            if (i > 5)
              break;
          }
        }

        foreach (var kv in progressDict) {
          if (!aDict.ContainsKey(kv.Key))
            aDict.Add(kv.Key, kv.Value);
        }

        if (DownloadScript.netStatsReportDict != null) {
          foreach (var kv in DownloadScript.netStatsReportDict) {
            if (!aDict.ContainsKey(kv.Key))
              aDict.Add(kv.Key, kv.Value);
          }
        }
      }

      Main.SendEvent(anEvent, aDict);
    }

    /// <summary>
    /// Tells Main the download ended before sending the final event, for success, cancel and
    /// failure alike.
    /// </summary>
    void SendFinishedEvent(string status, string reason = "") {
      Main.DownloadsFinished(lesson);
      SendAnEvent("assetsFinishedDownload", status, true, reason);
    }

    /// <summary>
    /// Icons are set to available with the current score only when the lesson's language is the
    /// app's current language; other icons keep their state.
    /// </summary>
    void DownloadFinished() {
      if (iconControllers != null && lesson.language == Settings.Language) {
        // score can be widely different for L1 vs EN
        int score = Scores.currLangScores.GetScoreByLessonNum(lesson.number);
        foreach (LessonIconController ctrl in iconControllers) {
          if (ctrl != null) {
            ctrl.SetStatus(ctrl.TrySetAvailable(score));
            ctrl.SetScore(score);
          }
        }
      }

      Main.DownloadsDone(lesson);
      SendFinishedEvent("success");
      // The lesson version is saved only on success, after the event and before the callback.
      Settings.SaveVersionForLesson(lesson.number, lesson.language, lesson.version.ToString());
      if (OnFinished != null) {
        OnFinished(lesson.number, lesson.language, true);
      }
      Deinit();
    }

    void DownloadCancelled(string reason = "") {
      SendFinishedEvent("cancelled", reason);
    }

    /// <summary>
    /// Stops the work and resets the icons, reports the failure, shows the network message only for
    /// foreground downloads, calls back with false, then removes the job and the object.
    /// </summary>
    void DownloadFailed(string reason) {
      StopDownload();
      SendFinishedEvent("failed", reason);
      if (!isBackground)
        DownloadScript.DownloadFailedCheckNetworkMessage(reason, false);
      if (OnFinished != null) {
        OnFinished(lesson.number, lesson.language, false);
      }
      Deinit();
    }

    /// <summary>
    /// Fails the download when progress has not changed for too long. The clock restarts on any
    /// change, on a negative value, while no request is active, or while paused.
    /// </summary>
    void UpdateTimeout(float progress) {
      bool stageProgressed = (progress != prevProgress) || progress < 0;
      if (stageProgressed || !wwwInProgress || downloadPaused) {
        prevProgress = progress;
        progressUpdatedLastTime = Time.realtimeSinceStartup;
      }
      float stuckTime = Time.realtimeSinceStartup - progressUpdatedLastTime;

      const float tLowStart = 20;
      const float tMedStart = 40;
      const float tHiStart  = 60;
      // Allowed stall: 20 s below 5% of the total, 40 s below 20%, 60 s after that. A request with
      // no progress yet gets 90%, for example 18 s.
      float offsetAdjusted = (totalProgress < 0.05f ? tLowStart : (totalProgress < 0.2f ? tMedStart : tHiStart));
      if (wwwInProgress && www != null && www.progress <= 0)
        offsetAdjusted *= 0.9f;

      if (stuckTime > offsetAdjusted) {
        string reason = "network timeout " + stuckTime.ToString("f2") + "s, stuck at "
          + progress.ToString("f0") + "%, lesson_" + lesson.number;
        DownloadFailed(reason);
      }
    }

    /// <summary>
    /// Each icon with a download transform gets the value on its radial bar, as an integer, or else
    /// on its TimerScript; -1 from StopDownload goes through the same path.
    /// </summary>
    void UpdateProgress(float progress) {
      if (iconControllers != null)
        foreach (LessonIconController ctrl in iconControllers)
          if (ctrl != null)
          {
            Transform downloadTrf = ctrl.DownloadTrf;
            if (downloadTrf != null) {
              RadialProgress rp = ctrl.RadialProgress;
              if (rp != null) {
                rp.UpdateProgress((int)progress);
              } else {
                TimerScript ts = downloadTrf.GetComponent<TimerScript>();
                if (ts != null)
                  ts.UpdateProgress(progress);
              }
            }
          }
    }

    /// <summary>
    /// Builds the registry key from server, lesson and asset type. Production lesson 12 in "fr" as
    /// jsonFile gives "prod_lesson12_fr_jsonFile"; shared zips leave out the language, and the
    /// alphabet leaves out the lesson number.
    /// </summary>
    static string GetHashForAsset(Lesson lesson, Lesson.AssetType type) {
      string res = (Settings.ProductionServer ? "prod" : "stage"); // default bucket, could be changed
      switch (type) {
        case Lesson.AssetType.jsonFile:
        	res += "_lesson" + lesson.number + "_" + lesson.language;
        	break;
      	case Lesson.AssetType.imagesLocalizedZip:
      	case Lesson.AssetType.audiosLocalizedZip:
        	res += "_lesson" + lesson.number + "_" + lesson.language;
        	break;
      	case Lesson.AssetType.imagesZip:
      	case Lesson.AssetType.audiosZip:
      	case Lesson.AssetType.spineAudiosZip:
        	res += "_lesson" + lesson.number;
        	break;
      	case Lesson.AssetType.alphabetImagesZip:
        	res += "_alphabet_" + lesson.language;
        	break;
      }
      res += ("_" + type);
      return res;
    }

    /// <summary>
    /// Stores the controller in the lesson's entry (the struct copy is written back), then
    /// recomputes pauses so the new controller gets its pause level at once. A missing entry is
    /// ignored.
    /// </summary>
    static void AttachControllerToJob(Lesson lesson, DownloadLessonAssetsController ctrl) {
      Lesson.AssetType type = Lesson.AssetType.jsonFile;
      string key = GetHashForAsset(lesson, type);
      if (jobsRegistry.ContainsKey(key)) {
        DownloadJob item = jobsRegistry[key];
        item.ctrl = ctrl;
        jobsRegistry[key] = item;
        RefreshPauseStateForAllControllers();
      }
    }
    /// <summary>
    /// Returns false without changes when the key exists, which is how a second download of the
    /// same lesson is refused. The new entry has no controller yet.
    /// </summary>
    static bool AddJobToRegistry(Lesson lesson, Lesson.AssetType type, int priority) {
      bool res = true;
      string key = GetHashForAsset(lesson, type);
      if (jobsRegistry.ContainsKey(key)) {
        res = false;
      } else {
        DownloadJob item = new DownloadJob();
        item.lessonNumber = lesson.number;
        item.language = lesson.language;
        item.ts = lesson.assetsMeta[(int)type].remoteTs;
        item.type = type;
        item.priority = priority;
        jobsRegistry.Add(key, item);
      }
      return res;
    }

    /// <summary>
    /// A lesson job is registered under its jsonFile key only.
    /// </summary>
    static bool AddJobToRegistry(Lesson lesson, int priority) {
      bool allSuccess = true;
      if (!AddJobToRegistry(lesson, Lesson.AssetType.jsonFile, priority))
        allSuccess = false;

      return allSuccess;
    }

    static bool IsJobInRegistry(Lesson lesson) {
      string key = GetHashForAsset(lesson, Lesson.AssetType.jsonFile);
      return jobsRegistry.ContainsKey(key);
    }

    /// <summary>
    /// Recomputes pauses only when an entry was actually removed, so jobs waiting behind it may
    /// resume.
    /// </summary>
    static void RemoveJobFromRegistry(Lesson lesson, Lesson.AssetType type) {
      string key = GetHashForAsset(lesson, type);
      if (jobsRegistry.ContainsKey(key)) {
        jobsRegistry.Remove(key);
        RefreshPauseStateForAllControllers();
      }
    }

    static void RemoveJobFromRegistry(Lesson lesson) {
      RemoveJobFromRegistry(lesson, Lesson.AssetType.jsonFile);
    }

    /// <summary>
    /// First finds the highest priority in the registry (starting from -100), then pauses each
    /// controller by its gap to it. Entries without a controller raise the maximum but are not
    /// paused.
    /// </summary>
    static void RefreshPauseStateForAllControllers() {
      int maxActivePriority = -100;
      foreach (KeyValuePair<string, DownloadJob> kv in jobsRegistry) {
        if (kv.Value.priority > maxActivePriority) {
          maxActivePriority = kv.Value.priority;
        }
      }
      foreach (KeyValuePair<string, DownloadJob> kv in jobsRegistry) {
        if (kv.Value.ctrl != null) {
          kv.Value.ctrl.Pause(maxActivePriority - kv.Value.priority);
        }
      }
    }

    /// <summary>
    /// Toggles a stub job at MaxPriority: the first call adds it and pauses every job below, the
    /// next call removes it. The refresh at the end is needed because adding does not refresh.
    /// </summary>
    public static void PauseAllDownloadsTest() {
      Lesson lesson = Lesson.CreateStubLesson(144000, "zxq");
      if (!AddJobToRegistry(lesson, MaxPriority)) {
        RemoveJobFromRegistry(lesson);
      }
      RefreshPauseStateForAllControllers();
    }

    /// <summary>
    /// Scans the controllers under tempObj for one of this language that is currently downloading
    /// the alphabet zip.
    /// </summary>
    static bool isAlphabetDownloadingForLanguage(string language) {
      bool alphabetAlreadyDownloading = false;
      for (int i = 0; i < tempObj.transform.childCount; i++) {
        GameObject childGo = tempObj.transform.GetChild(i).gameObject;
        DownloadLessonAssetsController dlaController =
          childGo.GetComponent<DownloadLessonAssetsController>();
        if (dlaController != null && dlaController.lesson.language == language) {
          if (dlaController.isAlphabetDownloading) {
            alphabetAlreadyDownloading = true;
            break;
          }
        }
      }
      return alphabetAlreadyDownloading;
    }

    /// <summary>
    /// Only lessons in the registry count, so a lesson stays "downloading" from registration until
    /// Deinit.
    /// </summary>
    public static bool IsDownloading(Lesson lesson) {
      return IsJobInRegistry(lesson);
    }

    public static void InitializeDownload(Lesson lesson, bool isBackground_ = false,
      bool isUpdate_ = false, System.Action<int, string, bool> OnFinishedCallback = null,
      int priority = LessonPriority,
      LessonIconController customIconCtrl = null)
    {
      bool isDownloading = false;
      // The same number and language means it is already running. The same number in another
      // language is cancelled, so the current language can download sooner.
      for (int i = 0; i < tempObj.transform.childCount; i++) {
        GameObject childGo = tempObj.transform.GetChild(i).gameObject;
        DownloadLessonAssetsController controller =
          childGo.GetComponent<DownloadLessonAssetsController>();
        if (controller != null && controller.lesson.number == lesson.number) {
          if (controller.lesson.language == lesson.language) {
            Debug.Log("Lesson#" + lesson.number + " is already being downloaded.");
            isDownloading = true;
            break;
          } else {
            Debug.Log("Lesson#" + lesson.number + " is already being downloaded for language " +
              controller.lesson.language + "; cancelling it to download current language faster");
            controller.Cancel("language_change");
          }
        }
      }

      // Also guards against a registry entry left without a running controller object.
      if (!isDownloading) {
        if (!AddJobToRegistry(lesson, priority)) {
          Debug.Log("Lesson#" + lesson.number + " is already being downloaded!");
          isDownloading = true;
        }
      }

      if (!isDownloading) {
        // A new download clears the global cancel flag.
        cancelAll = false;
        GameObject go = new GameObject("DownloadLessonAssets");
        go.transform.SetParent(tempObj.transform);
        DownloadLessonAssetsController controller = go.AddComponent<DownloadLessonAssetsController>();
        // Set before Init, because GetIconController reads it there.
        controller.customIconController = customIconCtrl;
        controller.Init(lesson, isBackground_, isUpdate_, OnFinishedCallback);

        // The controller is attached after Init, so a pause from higher-priority jobs applies
        // right after its coroutine has started.
        AttachControllerToJob(lesson, controller);

        controller.forDebugStr = "number = " + lesson.number + "  language = " + lesson.language;
      }
    }

    /// <summary>
    /// Finds the controller through the registry, matching number and language; a lesson with no
    /// attached controller is left as is.
    /// </summary>
    public static void CancelDownload(Lesson lesson) {
      DownloadLessonAssetsController ctrl = null;
      foreach (var job in jobsRegistry) {
        if (job.Value.ctrl != null) {
          Lesson jobLesson = job.Value.ctrl.lesson;
          if (jobLesson.number == lesson.number && jobLesson.language == lesson.language) {
            ctrl = job.Value.ctrl;
            break;
          }
        }
      }
      if (ctrl != null) {
        ctrl.Cancel("manual");
      }
    }

    /// <summary>
    /// Sets cancelAll for the system-lesson loop. With systemOnly, only jobs below LessonPriority
    /// are cancelled. Controllers are gathered first because Cancel removes registry entries, which
    /// would break the enumeration.
    /// </summary>
    public static void CancelAllDownloads(bool systemOnly = false) {
      Dbg.Log("Cancelling all download for " + (systemOnly ? "system" : "all") + " lessons!");
      cancelAll = true;

      List<DownloadLessonAssetsController> ctrlList = new List<DownloadLessonAssetsController>();
      foreach (var job in jobsRegistry) {
        if (job.Value.ctrl != null) {
          if (!systemOnly || job.Value.priority < LessonPriority)
            ctrlList.Add(job.Value.ctrl);
        }
      }
      foreach (DownloadLessonAssetsController ctrl in ctrlList) {
        if (ctrl != null)
          ctrl.Cancel("global");
      }

      DownloadScript.CancelAllDownloads();

      // A stopped coroutine never reaches its own cleanup, so the in-progress flag is cleared
      // here.
      if (sysLessonDownloaderCoroutine != null) {
        mainScript.StopCoroutine(sysLessonDownloaderCoroutine);
      }
      isSysLessonsDownloadInProgress = false;
    }

    public static int TotalConcurrentDownloads(int minPriority = LessonPriority) {
      return ConcurentDownloads(minPriority) + DownloadScript.ConcurentDownloads(minPriority);
    }

    /// <summary>
    /// Counts registry entries at or above the given priority; by default system and music jobs
    /// below LessonPriority are not counted.
    /// </summary>
    public static int ConcurentDownloads(int minPriority = LessonPriority) {
      int res = 0;
      foreach (KeyValuePair<string, DownloadJob> kv in jobsRegistry) {
        if (kv.Value.priority >= minPriority)
          res++;
      }
      return res;
    }

    /// <summary>
    /// Walks priorities from MaxPriority down to MinPriority and, for each matching lesson, waits
    /// until no job at lesson priority or higher is registered. It then starts a background update
    /// and waits until that lesson reports back or leaves the registry.
    /// </summary>
    static IEnumerator SystemLessonsDownloader(List<Lesson> list) {
      // usually this is needed for scene loading start to appear more quickly
      if (ConcurentDownloads() == 0) {
        // Waits 0.3 s only when nothing at lesson priority is running.
        yield return new WaitForSeconds(0.3f);
      }
      sysLessonNumberLastDownloaded = 0;
      for (int p = MaxPriority; p >= MinPriority; p--) {
        for (int i = 0; i < list.Count; i++) {
          Lesson lesson = list[i];
          if (lesson.downloadPriority == p) {
            while (!cancelAll && ConcurentDownloads() > 0) {
              yield return new WaitForSeconds(0.2f);
            }
            // After cancelAll, each priority level stops at its first matching lesson without
            // starting it, so the loop ends quickly.
            if (cancelAll)
              break;
            InitializeDownload(lesson, true, true, SystemLessonsDownloaderCallback,
              lesson.downloadPriority);
            while (!cancelAll && sysLessonNumberLastDownloaded != lesson.number && IsJobInRegistry(lesson)) {
              yield return new WaitForSeconds(0.2f);
            }
          }
        }
      }
      isSysLessonsDownloadInProgress = false;
      sysLessonDownloaderCoroutine = null;
    }

    /// <summary>
    /// Records which lesson finished, so the waiting loop can move on, and forwards the result with
    /// a fourth argument of true.
    /// </summary>
    public static void SystemLessonsDownloaderCallback(int lessonNumber, string lessonLanguage, bool isSuccess) {
      sysLessonNumberLastDownloaded = lessonNumber;
      if (sysLessonDownloadedCallback != null) {
        sysLessonDownloadedCallback(lessonNumber, lessonLanguage, isSuccess, true);
      }
    }

    /// <summary>
    /// Clears cancelAll and runs the downloader on mainScript, so it does not depend on any
    /// controller object.
    /// </summary>
    public static void StartDownloadingSystemLessons(List<Lesson> list, System.Action<int, string, bool, bool> callback) {
      cancelAll = false;
      sysLessonDownloadedCallback = callback;
      isSysLessonsDownloadInProgress = true;
      sysLessonDownloaderCoroutine = mainScript.StartCoroutine(SystemLessonsDownloader(list));
    }
  }
}
