/*
 * Models one lesson and, through static members, the whole lesson catalogue for the current
 * language. The lessons index JSON goes through CreateLessonsFromJson and CreateALessonFromJson
 * into Lesson objects. InitializeLessonsFromJson then orders them into the lessons list and the
 * lessonsIdx table keyed by number, builds the tag groups, synthetic lessons and the system lesson
 * map. Each lesson's own JSON is parsed by UpdateFromJson at one of three depths, and its asset
 * files on disk are checked against file names found in that JSON. Per-asset timestamps are kept
 * in PlayerPrefs, and downloaded lessons, previously published lessons and asset sizes are saved
 * per language. Init must run before any file check, and the catalogue must be initialized before
 * any lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.Models.Bible;
using Cyvibex.Models.LessonParts;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.Utils;
using UnityEngine;
using SimpleJSON;

public class Lesson
{
	/// <summary>
	/// Each value doubles as an index into assetsMeta, and assetsAmount is that array's length, so
	/// new asset kinds must go before it. allAssets is an alias of assetsAmount. It serves as a
	/// loop bound and, in AreAllFilesForAssetTypePresent and AssetTypeSetNeedsUpdate, as a request
	/// to handle all kinds at once.
	/// </summary>
	public enum AssetType {
		jsonFile,
		imagesZip,
		imagesLocalizedZip,
		audiosZip,
		audiosLocalizedZip,
		spineAudiosZip,
		alphabetImagesZip,
		iconFile,
		assetsAmount, // should always be the last one!
		allAssets = assetsAmount
	}

	/// <summary>
	/// Parsed by name from the lesson's download_method string in CreateALessonFromJson, so member
	/// names must match the JSON text exactly. The filesStream values make
	/// AreAllFilesForAssetTypePresent skip the on-disk check for images, audio or both.
	/// </summary>
	public enum DownloadMethod {
		zips,
		files,
		filesStreamAudio,
		filesStreamImages,
		filesStreamAll
	}

	/// <summary>
	/// One entry per AssetType, filled from lesson JSON by UpdateAssetMetaFromJson and
	/// CreateALessonFromJson. An asset counts as stale when remoteTs is greater than cachedTs, as
	/// in NeedIconUpdate. cachedTs is persisted in PlayerPrefs under the key built by
	/// HashForAssetType.
	/// </summary>
	public struct AssetsMeta {
		public ulong remoteTs; // timestamps from lesson json
		public ulong cachedTs; // cached timestamp, read and stored from local storage. Might be written to when download or update succeded.
		public ulong lastModTs; // last modification timestamp, for local assets (e.g. last translation modification). Affects cached timestamps.
		public bool needsUpdate;
		public string path; // path to zip or dir, may be different for different types
		public string name; // name of zip, may be different for different types
		/// <summary>
		/// Byte size read from the zip's size or sizes entry in the lesson JSON; zero until then.
		/// </summary>
		public int size;
	}

	/// <summary>
	/// Decides whether an asset's cached-timestamp key is per language or shared. The two
	/// non-localized zips, the spine audio zip and the icon give false; every other kind gives
	/// true, including jsonFile and alphabetImagesZip. Example: imagesLocalizedZip gives true, so
	/// its PlayerPrefs key carries the lesson's language code.
	/// </summary>
	public static bool isAssetLocalized(AssetType t) {
		switch (t) {
		case AssetType.imagesZip:
		case AssetType.audiosZip:
		case AssetType.spineAudiosZip:
			return false;
		}
		return (t != AssetType.iconFile);
	}

	/// <summary>
	/// Sized to AssetType.assetsAmount by InitAssetsMetaIfNeeded. Synthetic lessons made with new
	/// Lesson() in GenerateSyntheticLessons never get it, which is why the icon-version getters
	/// test isSynthetic before indexing.
	/// </summary>
	public Lesson.AssetsMeta[] assetsMeta;

	public bool published;
	public string minAppVersion;
	/// <summary>
	/// When non-null the lesson fails isLessonAvailable, so GetNextAvailableLessonFromTag never
	/// picks it as the next lesson.
	/// </summary>
	public int[] groupedLessons;
	public LessonVersion version;
	public int downloadPriority;
	public DownloadMethod downloadMethod = DownloadMethod.zips;
	public int biblVersesCount;
	public string btCourse;
	public string btLesson;
	public string[] bibleRefs;
	public int number;
	public int index;
	public string language;
	public int level;
	public string iconTitle;
	public string title;
	public string titleColorHex;
	public string subtitle;
	public string subtitleColorHex;
	public string overlayStartColorHex;
	public string overlayEndtColorHex;
    public string rasterImagesPath;
    public string vectorImagesPath;
    /// <summary>
    /// Read from icons.zip_ts of the lessons index JSON in CreateLessonsFromJson and shared by all
    /// lessons.
    /// </summary>
    public static ulong iconsZipTs;
	public string iconPath;
    public string imagePath;
    public string sharedBgImagePath;
    public string audiosPath;
    public string jsonPath;
	public string jsonString;
	public BibleVerse[] bibleTexts;
	public BibleVerse[] keyVerses;
    public float lessonStartTime;
    public float timeOnLesson;
    public bool isPart;
    public string voiceoverAudioPath;
	public bool isOptionalTasks;
	public bool isNewBadge;
	public string[] imageY7List;
    /// <summary>
    /// Built only by full task parsing, so it is null until then: TaskCount reports 0 and index
    /// lookups return null.
    /// </summary>
    private Task[] tasks;
	public bool showCantReadHiddenTasks = false;
	/// <summary>
	/// Filled from the audio zip's content object during header parsing: each key maps to the
	/// timestamp taken from the second element of its array.
	/// </summary>
	public Hashtable musicSceneAudiosTs;
	public ulong lessonTs;
	/// <summary>
	/// Filled by both partial and full task parsing, so task filtering can work without creating
	/// Task objects.
	/// </summary>
	private SomeTaskProperties[] somePropertiesOfTasks;

	/// <summary>
	/// Remembers a passed AreAllFilesPresent check, which also makes WasDownloaded true. It is
	/// reset when the lesson JSON text changes and when ClearLessonAssets removes the assets.
	/// </summary>
	private bool AreAllFilesPresentReturnedTrue = false;

    /// <summary>
    /// A positive value hides the lesson from IsVisibleAlways and from GetPublishedCountByLevel; -1
    /// and 0 leave it visible.
    /// </summary>
    public int updatedLessonId = -1;
	public bool isSynthetic;
    public bool isSystem;
    /// <summary>
    /// Set from show_bible_verse_id during full parsing; stays -1 when the JSON has no such number.
    /// </summary>
    private int _forceShowBibleTextId = -1;
    /// <summary>
    /// Holds only the lesson's tags that start with level-. Null or empty means IsVisibleByLevel
    /// passes at every level.
    /// </summary>
    public Hashtable levelTags;
    public string groupName = "";
    public string groupNameWhenLessonFoundAsNext = "";

    /// <summary>
    /// Keyed by lesson number, while lessons keeps insertion order; AddLesson writes both. A
    /// repeated number overwrites the hashtable entry but appends a second list item, so Count and
    /// lessonsIdx.Count can differ.
    /// </summary>
    public static Hashtable lessonsIdx = new Hashtable();
	private static List<Lesson> lessons = new List<Lesson>();
	public static int currentNumber; // last current, used when calling GetCurrent(), but no set
	public static string currentTag; // last current, used when calling GetCurrent(), but no set

	/// <summary>
	/// Position, among published lessons, of the first number in Features.outOfOrderLessons; set in
	/// InitializeLessonsFromJson and 0 when that lesson is absent.
	/// </summary>
	public static int firstLessonIndex = 0;

	/// <summary>
	/// Replaced with each catalogue load by CreateTagsProperties. GetSortedTagsProp fills its
	/// lessonIdxs, and the lesson-by-tag queries and next-lesson search rely on those indices.
	/// </summary>
	public static TagProp[] tagsProp;
	public static Hashtable tagsToIgnore; // tag names of tags, which are present in the json, but no tasks should be shown
	/// <summary>
	/// The five patterns are created only in Init, and the file-presence checks pass them to
	/// DoAllFilesMatchAtPath.
	/// </summary>
	private static System.Text.RegularExpressions.Regex regExImages;
	private static System.Text.RegularExpressions.Regex regExSvg;
	private static System.Text.RegularExpressions.Regex regExAllImages;
	private static System.Text.RegularExpressions.Regex regExAudio;
	private static System.Text.RegularExpressions.Regex regExAll;
	/// <summary>
	/// Language for which system lessons were last loaded. LoadSystemLessonsFromJson compares it
	/// with Settings.Language to detect a language switch.
	/// </summary>
	private static string sysLessonsLanguage;
	private int currentTaskIdx = -1; // The currently active-opened task of this lesson. Should be forgotten when lesson finishes.

	/// <summary>
	/// Every lesson parsed from the index JSON, including unpublished ones; only some are added to
	/// lessons.
	/// </summary>
	private static Lesson[] lessons_;

	private TaskScript _currentTaskScript;

	/// <summary>
	/// Cache of on-disk asset bytes per lesson number with ushort keys and uint values, so numbers
	/// must fit 0 to 65535. It is saved to and loaded from lessonsSizesFileName in 6-byte records.
	/// </summary>
	static Dictionary<ushort,uint> lessonsSizes = new Dictionary<ushort,uint>();
	static string lessonsSizesFileName = "/lessonsSizes.byte";

	/// <summary>
	/// Loaded per language by InitPreviouslyPublishedList and read by IsNewlyPublished and
	/// PublishedLessonsForLanguageCount.
	/// </summary>
	public static List<int> previouslyPublishedList = new List<int>(); // what lessons were on level 1 at last language inialization (can't detect after app restart)
	/// <summary>
	/// Numbers of lessons whose assets were recorded as downloaded for the current language. It is
	/// one of the conditions in WasDownloaded, and SetAndSaveAssetsDownloadedForLang persists it.
	/// </summary>
	public static List<int> assetsDownloadedForLessonList = new List<int>();

	/// <summary>
	/// Published system lessons by number, rebuilt in InitializeLessonsFromJson. The two maps below
	/// are filled while those lessons' JSON is parsed.
	/// </summary>
	public static Dictionary<int, Lesson> systemLessonsMap = new Dictionary<int, Lesson>();
	public static Dictionary<CyvibexController.SystemLesson, Lesson> systemScene2LessonsMap = new Dictionary<CyvibexController.SystemLesson, Lesson>();
	public static Dictionary<CyvibexController.SystemLesson, string> systemTaskDic = new Dictionary<CyvibexController.SystemLesson, string>();

	/// <summary>
	/// Joins course and lesson with a dash. Example: btCourse "A" and btLesson "3" give "A-3"; an
	/// empty btLesson gives just "A".
	/// </summary>
	public string GetBTIdString
	{
		get { return btCourse + (string.IsNullOrEmpty(btLesson) ? "" : "-" + btLesson); }
	}

	public int TaskCount
	{
		get { return (tasks == null ? 0 : tasks.Length); }
	}

	public int ForceShowBibleTextId
	{
		get { return _forceShowBibleTextId; }
	}

    public static int Count
    {
        get { return (lessons == null ? 0 : lessons.Count); }
    }

    /// <summary>
    /// Walks the whole ordered list on each call, so the cost grows with the lesson count.
    /// </summary>
    public static int VisibleCount
    {
        get
        {
			int count = 0;
			foreach (Lesson l in lessons) {
				if (l.IsVisible)
					count++;
			}
			return count;
        }
    }

    public static int PublishedCount
    {
        get
        {
			int count = 0;
			foreach (Lesson l in lessons) {
				if (l.IsVisible && l.published)
					count++;
			}
			return count;
        }
    }

    /// <summary>
    /// System and synthetic lessons are left out even when WasDownloaded is true for them.
    /// </summary>
    public static int DownloadedCount {
        get{
			int count = 0;
			foreach (Lesson l in lessons) {
				if (l.WasDownloaded && !l.isSystem && !l.isSynthetic)
					count++;
			}
			return count;
        }
    }

	/// <summary>
	/// Tags are matched by substring of their title or subtitle key, not by name. Example: "game"
	/// matches any tag whose key contains "game". A lesson listed in two matching tags is counted
	/// twice, and numbers missing from lessonsIdx are skipped.
	/// </summary>
	public static int TagCount(string tag)
	{
		int count = 0;
		if (Lesson.tagsProp != null) {
			foreach (TagProp tag_prop in Lesson.tagsProp) {
				if (tag_prop.lessonIds == null)
					continue;
				if (!tag_prop.titleKey.Contains(tag) && !tag_prop.subtitleKey.Contains(tag))
					continue;
				foreach (int lNo in tag_prop.lessonIds) {
					Lesson l = GetLessonByNumber(lNo);
					if (l == null)
						continue;
					if (l.IsVisible && l.published)
						count++;
				}
			}
		}
		return count;
	}

    public static int RegularCount
    {
        get { return TagCount("regular"); }
    }

    public static int BibleTimeCount
    {
        get { return TagCount("bibleTime"); }
    }

    public static int GameCount
    {
        get { return TagCount("game"); }
    }

	/// <summary>
	/// Uses the same substring match as TagCount, so a lesson in two matching tags appears twice.
	/// Order follows tagsProp and then each tag's lessonIds.
	/// </summary>
	public static List<Lesson> TagLessons(string tag)
	{
		List<Lesson> result = new List<Lesson>();
		if (Lesson.tagsProp != null) {
			foreach (TagProp tag_prop in Lesson.tagsProp) {
				if (tag_prop.lessonIds == null)
					continue;
				if (!tag_prop.titleKey.Contains(tag) && !tag_prop.subtitleKey.Contains(tag))
					continue;
				foreach (int lNo in tag_prop.lessonIds) {
					Lesson l = GetLessonByNumber(lNo);
					if (l == null)
						continue;
					if (l.IsVisible && l.published)
						result.Add(l);
				}
			}
		}
		return result;
	}

    public static List<Lesson> RegularLessons()
    {
        return TagLessons("regular");
    }

    public static List<Lesson> IntroLessons()
    {
        return TagLessons("intro");
    }

    public static List<Lesson> BibleTimeLessons()
    {
        return TagLessons("bibleTime");
    }

    public static List<Lesson> ChristmasLessons()
    {
        return TagLessons("christmas");
    }

    public static List<Lesson> EasterLessons()
    {
        return TagLessons("easter");
    }

    public static List<Lesson> GameLessons()
    {
        return TagLessons("game");
    }

    /// <summary>
    /// The key is first looked up in Features; only when that gives an empty value is the key
    /// itself read as the list. Example: key "3,7,x" with no feature entry gives lessons 3 and 7 if
    /// both exist, while "x" fails TryParse and is skipped.
    /// </summary>
    public static List<Lesson> LessonsByNumbers(string key)
    {
        List<Lesson> result = new List<Lesson>();
        string lesson_nos = Features.GetString(key, "");
        string[] lesson_nos_seq;
        if (string.IsNullOrEmpty(lesson_nos))
        {
            lesson_nos_seq = key.Split(new char[] { ',' });
        }
        else
        {
            lesson_nos_seq = lesson_nos.Split(new char[] { ',' });
        }
        int i;
        foreach (string lesson_nos_str in lesson_nos_seq)
        {
            if (int.TryParse(lesson_nos_str, out i))
            {
                Lesson l = GetLessonByNumber(i);
                if (l != null)
                {
                    result.Add(l);
                }
            }
        }
        return result;
    }

	/// <summary>
	/// Walks positions 0 to lessonsIdx.Count - 1 of the ordered list, keeping non-system lessons
	/// that are visible and published. It then removes any lesson that GameLessons returns.
	/// </summary>
	public static List<Lesson> AllBasicLessons()
	{
		List<Lesson> result = new List<Lesson>();
		for (int i = 0; i < lessonsIdx.Count; i++) {
			Lesson l = GetLessonByIndex(i);
			if (l == null)
				continue;
			if (l.isSystem || !l.IsVisible || !l.published) 
				continue;
			result.Add(l);
		}
        foreach (Lesson g in GameLessons())
        {
            result.Remove(g);
        }
		return result;
	}

	public float LessonProgress() {
		return LessonResult.GetProgress(this.number);
	}

	/// <summary>
	/// Returns the first tag whose lessonIds contain this lesson's number. When there is none, or
	/// tagsProp is null, it returns a default TagProp with all fields null or zero.
	/// </summary>
	public TagProp GetTagProp() {
		TagProp tagp = new TagProp();
		if (tagsProp == null)
			return tagp;
		foreach (TagProp tp in tagsProp) {
			bool found = false;
			if (tp.lessonIds == null) {
				continue;
			}
			foreach(int lNo in tp.lessonIds) {
				if (lNo == this.number) {
					found = true;
					break;
				}
			}
			if (found) {
				tagp = tp;
				break;
			}
		}
		return tagp;
	}

	/// <summary>
	/// With tags, each membership is counted, so a lesson in two tags counts twice and unpublished
	/// lessons count too. Without tags it falls back to the visible lessons in the list.
	/// </summary>
	public static int VisibleWithAllTagsCount
	{
		get {
			int count = 0;
			if (Lesson.tagsProp != null) {
				foreach (TagProp tag_prop in Lesson.tagsProp) {
					if (tag_prop.lessonIds == null)
						continue;
					foreach (int lNo in tag_prop.lessonIds) {
						Lesson l = GetLessonByNumber(lNo);
						if (l == null)
							continue;
						if (l.IsVisible)
							count++;
					}
				}
			} else {
				foreach (Lesson l in lessons) {
					if (l.IsVisible)
						count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Also fills each tag's lessonIdxs by mapping lesson numbers to list positions; an unknown
	/// number leaves 0 in its slot. GetNextAvailableLessonFromTag depends on these indices. Tags
	/// with a visible published lesson come first, then the others in their original order. Tags
	/// with null lessonIds are dropped.
	/// </summary>
	public static TagProp[] GetSortedTagsProp()
	{
		if (tagsProp == null)
			return null;
		List<TagProp> result = new List<TagProp>();
		List<int> notPublishedGroupsIdxs = new List<int>();
		for (int i = 0; i < tagsProp.Length; i++) {
			if (tagsProp[i].lessonIds == null)
				continue;
			bool isAnyValidAndPublished = false;
			tagsProp[i].lessonIdxs = new int[tagsProp[i].lessonIds.Length];
			for (int j = 0; j < tagsProp[i].lessonIds.Length; j++) {
				Lesson l = GetLessonByNumber(tagsProp[i].lessonIds[j]);
				if (l != null && l.IsVisible && l.published)
					isAnyValidAndPublished = true;
				if (l != null)
					tagsProp[i].lessonIdxs[j] = l.Index;
			}
			if (isAnyValidAndPublished)
				result.Add(tagsProp[i]);
			else
				notPublishedGroupsIdxs.Add(i);
		}
		for (int i = 0; i < notPublishedGroupsIdxs.Count; i++) {
			result.Add(tagsProp[notPublishedGroupsIdxs[i]]);
		}
		return result.ToArray();
	}

	/// <summary>
	/// Example: levelTags holding only level-1, asked for level 2, gives false unless
	/// ShowUniversalLevel is on and 2 equals difficultyLevelsWithUniversal - 1.
	/// </summary>
	public bool IsVisibleByLevel(int level)
	{
		return (levelTags == null
			|| levelTags.Count == 0
			|| levelTags.Contains("level-" + level)
			|| (Settings.ShowUniversalLevel && level == Features.difficultyLevelsWithUniversal - 1));
	}

	/// <summary>
	/// Counts the same lessons IsVisibleAlways would show, but for the given level instead of the
	/// user's level.
	/// </summary>
	public static int GetPublishedCountByLevel(int level) {
		int cnt = 0;
		foreach (var l in lessons) {
			if (l.updatedLessonId <= 0 && !l.isSystem && l.IsVisibleByLevel(level) && l.published) {
				++cnt;
			}
		}
		return cnt;
	}
	public bool IsVisibleAlways
	{
		get { return (this.updatedLessonId <= 0 && !this.isSystem && this.IsVisibleByLevel(Settings.LevelOfDifficulty)); }
	}

	/// <summary>
	/// Non-system lessons pass at any level; a system lesson passes only if it is synthetic and
	/// synthetic lessons are shown. This decides which lessons go into the first pass of
	/// InitializeLessonsFromJson.
	/// </summary>
	public bool IsVisibleAtLeastAtSomeLevel {
		get { return !this.isSystem || (this.isSynthetic && Settings.ShowSyntheticLessons); }
	}

	public bool IsVisible {
		get { return (this.IsVisibleAlways || (this.isSynthetic && Settings.ShowSyntheticLessons)); }
	}

	/// <summary>
	/// Compares only the third dot-separated part of both strings. Example: minAppVersion "6.3.40"
	/// with app version "7.0.12" compares 12 with 40 and gives false. If either string is empty,
	/// has fewer than three parts or the part isn't a number, the result stays true.
	/// </summary>
	public bool AppVersionSuitable {
		get {
			bool needCountOrRemove = true;
			if (!String.IsNullOrEmpty(minAppVersion) && !String.IsNullOrEmpty(Settings.APP_VERSION)) {
				int minAppVersionInt = -1;
				int appVersionInt = -1;
				var minAppVersionSplit = minAppVersion.Split('.');
				if (minAppVersionSplit.Length >= 3) {
					try {
						minAppVersionInt = Convert.ToInt32(minAppVersionSplit[2]);
					} catch {}
				}
				var appVersionSplit = Settings.APP_VERSION.Split('.');
				if (appVersionSplit.Length >= 3) {
					try {
						appVersionInt = Convert.ToInt32(appVersionSplit[2]);
					} catch {}
				}
				if (minAppVersionInt > -1 && appVersionInt > -1) {
					needCountOrRemove = appVersionInt >= minAppVersionInt;
                }
			}
			return needCountOrRemove;
		} 
	}

	/// <summary>
	/// A plain text search in the stored JSON, so it matches only that exact spacing of key and
	/// value.
	/// </summary>
	public bool NeedsAlphabet {
		get {
			bool needs = false;
			if (!string.IsNullOrEmpty(jsonString)) {
				needs = jsonString.Contains("\"type\": \"first_letter\"");
			}
			return needs;
		}
	}

	public static void AddLesson(Lesson lesson)
	{
		lessonsIdx[lesson.number] = lesson;
		lessons.Add(lesson);
	}

	/// <summary>
	/// currentNumber 0 or below means no current lesson.
	/// </summary>
	public static Lesson GetCurrent()
	{
		if (currentNumber > 0) {
			return GetLessonByNumber(currentNumber);
		} else {
			return null;
		}
	}

	public static Lesson GetLessonByNumber(int lessonNumber)
	{
		return (Lesson)lessonsIdx[lessonNumber];
	}

	/// <summary>
	/// Returns null when the list is empty or idx is at or past its end.
	/// </summary>
	public static Lesson GetLessonByIndex(int idx)
	{
		return (Count <= 0 || idx >= Count ? null : lessons[idx]);
	}

    /// <summary>
    /// Also resets the system lesson maps and sysLessonsLanguage.
    /// </summary>
    public static void Clear()
    {
		lessonsIdx.Clear();
		lessons.Clear();
		ClearSystemLessons();
    }

	/// <summary>
	/// Deletes the raster, vector and audio folders of the lesson. It then clears the persisted
	/// downloaded flag through the WasDownloaded setter and resets the file-check memo. Finally it
	/// drops the cached size and rewrites the size file at once. The lesson must be in the list,
	/// since its object is looked up after the folders are gone.
	/// </summary>
	public static void ClearLessonAssets(int lessonNumber)
	{
		string imagesPathRaster = "/lessons/images/raster/" + lessonNumber;
		string imagesPathVector = "/lessons/images/vector/" + lessonNumber;
		string audiosPath = "/lessons/audios/" + lessonNumber;

		if (Storage.DirectoryExists(imagesPathRaster))
			Storage.Clear(imagesPathRaster);
        
		if (Storage.DirectoryExists(imagesPathVector))
			Storage.Clear(imagesPathVector);
        
		if (Storage.DirectoryExists(audiosPath))
			Storage.Clear(audiosPath);

        Lesson lesson = lessons.Find(l => l.number == lessonNumber);
        if (lesson.WasDownloaded)
        {
			lesson.WasDownloaded = false;
        }
        lesson.AreAllFilesPresentReturnedTrue = false;

		RemoveLessonSizeFromDict(lesson.number);
		SaveLessonsSizesDict();
	}

	public static long LessonAssetsSize(int lessonNumber)
	{
		long size = 0;
        size += Storage.GetDirectorySize("/lessons/images/raster/" + lessonNumber);
        size += Storage.GetDirectorySize("/lessons/images/vector/" + lessonNumber);
        size += Storage.GetDirectorySize("/lessons/audios/" + lessonNumber);
		return size;
	}

	public static void ClearTagsMusicAssets()
	{
        string tagsDir = "/lessons/lesson_tags/audios";
        if (Storage.DirectoryExists(tagsDir))
        {
            Storage.Clear(tagsDir);
        }
	}

	public static long TagsMusicSize()
	{
        return Storage.GetDirectorySize("/lessons/lesson_tags/audios");
	}

	/// <summary>
	/// An iterator meant to be run as a coroutine. It yields a frame before each lesson it handles
	/// while deletedCount is a multiple of ten, so with onlyCompleted the lessons it skips can each
	/// yield as well. Downloaded lessons that are system, synthetic or current (when exceptCurrent)
	/// are passed over. onEnd receives only the bytes of the deleted lesson assets. Tag music is
	/// reported only in the analytics event at the end.
	/// </summary>
	public static IEnumerable ClearAllLessonsAssetsIE(Action<float> onIteration, System.Action<long> onEnd, bool onlyCompleted = false, bool exceptCurrent = true)
	{
		long totalDeletedSize = 0;
		List<int> deletedNumbers = new List<int>();
		int deletedCount = 0;
		long freeSpaceBefore = Storage.FreeSpace;
		int cnt = lessons.Count;
		for (int i = 0; i < cnt; i++) {
			Lesson lesson = lessons[i];
			if (!lesson.WasDownloaded || lesson.isSystem || lesson.isSynthetic || (lesson.number == currentNumber && exceptCurrent))
				continue;

			if (deletedCount % 10 == 0) {
				yield return null;
				if (onIteration != null)
					onIteration.Invoke((float)(deletedCount)/(float)(cnt));
			}

			// Deletes unless onlyCompleted is set and progress is below 100. The size is read from
			// the cache before ClearLessonAssets removes that entry.
			if (!(onlyCompleted && LessonResult.GetProgress(lesson.number) < 100)) {
				totalDeletedSize += GetLessonSizeFromDict(lesson.number);
				deletedNumbers.Add(lesson.number);
				ClearLessonAssets(lesson.number);
				deletedCount++;
			}
        }
		float tagsMusicSize = 0;
		// With onlyCompleted a tag's music file goes only when none of its lessons is partly done.
		// Progress 0 counts as done here, so a tag whose lessons are all unstarted or finished
		// loses its music.
		if (onlyCompleted) {
			foreach (var tp in tagsProp) {
				string tagsMusicPath = Storage.GetPathWoTs(tp.bgMusicPath);
				if (!string.IsNullOrEmpty(tagsMusicPath) && tp.lessonIds != null && Storage.FileExists(tagsMusicPath)) {
					bool allCompleted = true;
					foreach (int lNo in tp.lessonIds) {
						float capletionParcent = LessonResult.GetProgress(lNo);
						if (capletionParcent > 0 && capletionParcent < 100) {
							allCompleted = false;
							break;
						}
					}
					if (allCompleted) {
						tagsMusicSize += new System.IO.FileInfo(Storage.directory + tagsMusicPath).Length;
						Storage.DeleteFile(tagsMusicPath);
					}
				}
			}
		} else {
			// Without onlyCompleted the whole tag music folder is measured and removed.
			tagsMusicSize = TagsMusicSize();
			if (tagsMusicSize > 0) {
				ClearTagsMusicAssets();
			}
		}
		yield return new WaitForEndOfFrame();
        if (onEnd != null)
            onEnd(totalDeletedSize);
		yield return null;
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		eventParams.Add("count", deletedCount.ToString());
		eventParams.Add("lessonIDs", string.Join(",", deletedNumbers) + (tagsMusicSize > 0 ? ",TagsMusic" : ""));
		// Sizes are turned into megabytes by dividing by 1048576 and printed with two decimals.
		eventParams.Add("erased_MB", ((totalDeletedSize + tagsMusicSize) / 1048576f).ToString("f2"));
		eventParams.Add("freeSpaceBefore_MB", (freeSpaceBefore / 1048576f).ToString("f2"));
		eventParams.Add("freeSpaceAfter_MB", (Storage.FreeSpace / 1048576f).ToString("f2"));
		Main.SendEvent("assetsCleared", eventParams);
		yield return null;
	}

	/// <summary>
	/// Sums the cached sizes only, without touching disk for lessons. completed covers lessons
	/// whose progress has reached 100. Tag music is added to the total only, not to completed.
	/// </summary>
	public static IEnumerable GetLessonsAssetsSizesIE(Action<float> onIteration, System.Action<long, long> onEnd)
	{
		long total = 0;
		long completed = 0;
		int iteration = 0;
		int cnt = lessonsSizes.Count;
		foreach (var item in lessonsSizes) {
			if (iteration % 10 == 0) {
				yield return null;
			}
			if (onIteration != null)
				onIteration.Invoke((float)(iteration) / (float)(cnt));
			total += item.Value;
			if (LessonResult.GetProgress(item.Key) >= 100)
				completed += item.Value;
			iteration++;
		}
		total += Lesson.TagsMusicSize();
		yield return new WaitForEndOfFrame();
        if (onEnd != null)
			onEnd(total, completed);
		yield return null;
	}

	/// <summary>
	/// On a cache miss it measures the folders on disk and stores the result in memory. The size
	/// file is not rewritten here, so callers save it themselves when needed.
	/// </summary>
	public static long GetLessonSizeFromDict(int lessonNumber) {
		uint size;
		if (!lessonsSizes.TryGetValue((ushort)lessonNumber, out size)) {
			size = (uint)LessonAssetsSize(lessonNumber);
			SetLessonSizeToDict((ushort)lessonNumber, size);
		}
		return size;
	}

	public static void SetLessonSizeToDict(int lessonNumber, long size) {
		if (Lesson.lessonsSizes.ContainsKey((ushort)lessonNumber)) {
			lessonsSizes[(ushort)lessonNumber] = (uint)size;
		} else {
			Lesson.lessonsSizes.Add((ushort)lessonNumber, (uint)size);
		}
	}

	/// <summary>
	/// With onlyCompleted only lessons at progress 100 or more are summed; otherwise every cached
	/// entry is.
	/// </summary>
	public static long GetAllLessonsSizeFromDict(bool onlyCompleted = false) {
		long size = 0;
		foreach(var kv in lessonsSizes) {
			if (onlyCompleted && LessonResult.GetProgress(kv.Key) >= 100)
				size += kv.Value;
			else if (!onlyCompleted)
				size += kv.Value;
		}
		return size;
	}

	public static bool RemoveLessonSizeFromDict(int lessonNumber) {
		return lessonsSizes.Remove((ushort)lessonNumber);
	}

	/// <summary>
	/// Each record is the 2-byte key followed by the 4-byte value, in BitConverter's native byte
	/// order. Example: three entries give an 18-byte file, with the second record starting at byte
	/// 6.
	/// </summary>
	public static void SaveLessonsSizesDict() {
		int lessonItemStructLen = 6;
		byte[] bytes = new byte[lessonsSizes.Count * lessonItemStructLen];
		int i = 0;
		foreach(var kv in lessonsSizes) {
			try {
				BitConverter.GetBytes(kv.Key).CopyTo(bytes, i * lessonItemStructLen);
				BitConverter.GetBytes(kv.Value).CopyTo(bytes, i * lessonItemStructLen + 2);
				i++;
			} catch(System.IndexOutOfRangeException e) {
				Debug.Log("SaveLessonSizeDict: " + e.Message);
			}
		}
		Storage.WriteBytes(lessonsSizesFileName, bytes, false);
	}

	/// <summary>
	/// Reads whole 6-byte records and ignores a shorter tail. A repeated key makes Add throw
	/// ArgumentException after i has already advanced, so that record is logged and skipped.
	/// Returns false only when the file could not be read, and the in-memory cache is kept in that
	/// case.
	/// </summary>
	public static bool LoadLessonsSizesDict() {
		byte[] bytes = Storage.ReadBytes(lessonsSizesFileName);
		bool success = false;
		if (bytes != null) {
			int lessonItemStructLen = 6;
			int i = 0;
			lessonsSizes.Clear();
			while (i + lessonItemStructLen <= bytes.Length) {
				try {
					ushort key = BitConverter.ToUInt16(bytes, i);
					uint val = BitConverter.ToUInt32(bytes, i + 2);
					i += lessonItemStructLen;
					lessonsSizes.Add(key, val);
				} catch(ArgumentException e) {
					Debug.Log("lessonSizes.byte file has wrong size: " + e.Message);
				}
			}
			success = true;
		}
		return success;
	}

	public static void ClearLessonsSizesInfo() {
		Storage.DeleteFile(lessonsSizesFileName);
		lessonsSizes.Clear();
	}

	/// <summary>
	/// Age is measured from the last write of the lesson's result file for the current language. A
	/// default DateTime, treated as no file, gives a zero span.
	/// </summary>
	public static TimeSpan GetLessonAge(int lessonNumber)
	{
		TimeSpan diff = new TimeSpan();
		string filePath = "/results/default/" + Settings.Language + "/lesson-" + lessonNumber + ".json";
		DateTime ts = Storage.GetFileLastWriteTime(filePath);
		if (ts != new DateTime()) {
			diff = DateTime.Now - ts;
		}
		return diff;
	}

	/// <summary>
	/// With sort the list stays in descending age. FindLastIndex finds the last entry at least as
	/// old, and the new one goes right after it. Example: ages [50, 30] and a new 40 give index 0,
	/// insert at 1, and then [50, 40, 30].
	/// </summary>
	public static int[] GetOldLessons(float hoursTreshold = 24, int exceptLessonNumber = 0, bool sort = true)
	{
		List<KeyValuePair<int,float>> numbersAges = new List<KeyValuePair<int, float>>();
		foreach (Lesson lesson in lessons)
		{
			if (!lesson.WasDownloaded || lesson.isSystem || lesson.isSynthetic || (lesson.number == exceptLessonNumber))
				continue;

			var age = (float)GetLessonAge(lesson.number).TotalHours;
			if (age > hoursTreshold) {
				if (sort) {
					int insertPos = numbersAges.FindLastIndex(p => (p.Value >= age));
					numbersAges.Insert(insertPos + 1, new KeyValuePair<int, float>(lesson.number, age));
				} else {
					numbersAges.Add(new KeyValuePair<int, float>(lesson.number, age));
				}
			}
		}
		int[] result = new int[numbersAges.Count];
		for (int i = 0; i < result.Length; i++) {
			result[i] = numbersAges[i].Key;
		}
		return result;
	}

    public int Index
    {
        get { return index; }
    }

    /// <summary>
    /// Also sets the static currentTag, which GetNextAvailableLessonFromTag uses to pick the tag to
    /// continue in.
    /// </summary>
    public void SetCurrent(string currTag="")
    {
		currentTag = currTag;
        currentNumber = number;
		ResetCurrentTask();
    }

    public static Lesson GetNextAvailableLesson(int currIdx = -1, bool notDownloaded = false) {
		return GetNextAvailableLessonFromTag(currIdx, notDownloaded);
	}

	public static bool IsNextAvailableAndDownloaded(int currIdx = -1) {
		Lesson lesson = GetNextAvailableLesson(currIdx);
		return (lesson != null && lesson.WasDownloaded);
	}

	/// <summary>
	/// Reads the index JSON of the given language from disk and parses its tags separately, leaving
	/// the static tagsProp untouched. Returns the title key of the first non-synthetic tag listing
	/// the lesson, or an empty string.
	/// </summary>
	public static string GetGroupKeyByLessonId(string language, int lessonId) {
		TagProp[] tags = null;
		string lessonsJsonPath = Storage.GetLessonsJsonPath(language, Settings.Level);
		string json = Storage.FileExists(lessonsJsonPath) ? Storage.ReadString(lessonsJsonPath) : null;
		if (!string.IsNullOrEmpty(json)) {
			SimpleJSON.JSONNode jsonObj;
			Lesson.ParseJsonString(json, out jsonObj);
			Hashtable tagsIgnore;
			tags = Lesson.CreateTagsProperties(jsonObj, out tagsIgnore);
		}
		if (tags != null) {
			foreach (var tag in tags) {
				if (tag.isSynthetic || tag.lessonIds == null) 
					continue;
				foreach (var lessonId_ in tag.lessonIds) {
					if (lessonId_ == lessonId)
						return tag.titleKey;
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Walks tags in order using lessonIdxs from GetSortedTagsProp. With curIdx -1 it takes the
	/// first available lesson of the first tag that has one. Otherwise it looks only in the tag
	/// named currentTag for curIdx and takes the entry after it. Example: tag A holds [4,5,6],
	/// curIdx 4. Lesson 5 is unavailable, so curIdx becomes -1, j=1 retries 5, and j=2 returns
	/// lesson 6. When a tag runs out, the search moves to the next tag with curIdx -1.
	/// </summary>
	public static Lesson GetNextAvailableLessonFromTag(int curIdx, bool notDownloaded = false) {
		Lesson retval = null;
		string currTag = Lesson.currentTag;
		for (int i = 0; tagsProp != null && i < tagsProp.Length; i++) {
			bool found = false;
			if (tagsProp[i].lessonIdxs != null) {
				if (currTag == tagsProp[i].name || curIdx == -1) {
					for (int j = 0; j < tagsProp[i].lessonIdxs.Length; j++) {
						int le = tagsProp[i].lessonIdxs[j];
						int nextIdx = -1;
						if (curIdx == le || curIdx == -1) {
							if (curIdx == -1)
								nextIdx = tagsProp[i].lessonIdxs[j];
							else {
								if (j + 1 < tagsProp[i].lessonIdxs.Length) {
									nextIdx = tagsProp[i].lessonIdxs[j + 1];
								}
							}
							if (nextIdx > -1) {
								Lesson l = GetLessonByIndex(nextIdx);
								if (isLessonAvailable(l) && (notDownloaded ? !l.WasDownloaded : true)) {
									found = true;
									// Records the tag name in effect when the lesson was found;
									// PredownloadAllAvailableLessonsIe passes it back to
									// SetCurrent.
									l.groupNameWhenLessonFoundAsNext = currTag;
									retval = l;
									break;
								} else {
									curIdx = -1; // forcefully reset index, since we didn't find it in this tag (e.g. disabled by maxAppVersion)
								}
							}
						}
					}
					// Setting currTag to the next tag's name makes the name test pass on the next
					// iteration, so the search goes on tag by tag.
					if (found || i + 1 >= tagsProp.Length) {
						break;
					} else {
						currTag = tagsProp[i+1].name;
						curIdx = -1;
					}
				}
			}
			if (retval != null)
				break;
		}
		return retval;
	}

	/// <summary>
	/// A lesson that is unpublished, too new for the app, hidden at the user's level or part of a
	/// group is never offered as next.
	/// </summary>
	private static bool isLessonAvailable(Lesson l) {
		return l != null && l.published && l.AppVersionSuitable && l.IsVisible && l.groupedLessons == null;
	}

	/// <summary>
	/// Setting false records the lesson as viewed in Settings; setting true does nothing.
	/// </summary>
	public bool IsNew
	{
		get { return (!Settings.IsLessonPreviouslyViewed(this.number) && this.isNewBadge); }
		set {
			if (!value)
				Settings.SetLessonAsPreviouslyViewed(this.number);
		}
	}

	public bool IsNewlyPublished
	{
		get { return !previouslyPublishedList.Contains(this.number); }
		// Only published lessons are affected. Setting false adds the number once, and setting
		// true only logs a warning.
		set {
			if (published) {
				if (!value) {
					if (!previouslyPublishedList.Contains(number))
						previouslyPublishedList.Add(number);
				} else {
					Debug.LogWarning("Cannot set published lesson as new.");
				}
			}
		}
	}

	/// <summary>
	/// Replaces the list object with the one stored for the current language, or leaves it empty
	/// when nothing is stored.
	/// </summary>
	private static void InitPreviouslyPublishedList() {
		previouslyPublishedList.Clear();
		object tag;
		Storage.DeSerealizeObj("NewlyPublishedList", Settings.Language, out tag);
		if (tag != null)
			previouslyPublishedList = (List<int>)tag;
	}

	public static void SavePreviouslyPublishedList() {
		Storage.SerealizeObj("NewlyPublishedList", Settings.Language, previouslyPublishedList);
	}
	
	public static int PublishedLessonsForLanguageCount() {
		return previouslyPublishedList.Count;
	}

	private bool IsAssetsDownloaded {
		get { return assetsDownloadedForLessonList.Contains(this.number); }
	}

	/// <summary>
	/// Changes only the in-memory list. Saving is left to SaveAssetsDownloadedList or
	/// SetAndSaveAssetsDownloadedForLang.
	/// </summary>
	public static void SetAssetsDownloaded(int lessonNumber, bool assetsDownloaded) {
		if (!assetsDownloadedForLessonList.Contains(lessonNumber) & assetsDownloaded) {
			assetsDownloadedForLessonList.Add(lessonNumber);
		} else if (assetsDownloadedForLessonList.Contains(lessonNumber) && !assetsDownloaded) {
			assetsDownloadedForLessonList.Remove(lessonNumber);
		}
	}

	/// <summary>
	/// For the active language it edits the in-memory list only when the flag actually changes,
	/// then saves it. For another language it loads that language's stored list; if none is stored,
	/// nothing is written. In that branch Add runs without a contains check, so repeating true
	/// stores the number again.
	/// </summary>
	public static void SetAndSaveAssetsDownloadedForLang(int lessonNumber, string language, bool assetsDownloaded) {
		List<int> list = null;
		if (language == Settings.Language) { // modify currently initialized lesson list
			if (!assetsDownloadedForLessonList.Contains(lessonNumber) & assetsDownloaded
				|| assetsDownloadedForLessonList.Contains(lessonNumber) && !assetsDownloaded) {
				list = assetsDownloadedForLessonList;
			}
		} else { // deserealize from different lang
			object tag;
			Storage.DeSerealizeObj("AssetsDownloadedList", language, out tag);
			if (tag != null)
				list = (List<int>)tag;
		}
		if (list != null) { // save 
			if (assetsDownloaded) {
				list.Add(lessonNumber);
			} else {
				list.Remove(lessonNumber);
			}
			Storage.SerealizeObj("AssetsDownloadedList", language, list);
		}
	}

	private static void InitAssetsDownloadedForLessonList() {
		assetsDownloadedForLessonList.Clear();
		object tag;
		Storage.DeSerealizeObj("AssetsDownloadedList", Settings.Language, out tag);
		if (tag != null)
			assetsDownloadedForLessonList = (List<int>)tag;
	}

	public static void SaveAssetsDownloadedList() {
		Storage.SerealizeObj("AssetsDownloadedList", Settings.Language, assetsDownloadedForLessonList);
	}

    /// <summary>
    /// Must run before any file-presence check. Each pattern matches a quoted bare file name of
    /// word characters and dashes with one of the listed extensions, and the extension is matched
    /// without regard to case. Names containing dots or slashes before the extension don't match.
    /// </summary>
    public static void Init()
    {
		regExImages = new Regex("\"[\\w\\-]+\\.(?i)(png|jpg|jpeg|txt)\"");
		regExSvg = new Regex("\"[\\w\\-]+\\.(?i)(svg)\"");
		regExAllImages = new Regex("\"[\\w\\-]+\\.(?i)(png|jpg|jpeg|txt|svg)\"");
		regExAudio = new Regex("\"[\\w\\-]+\\.(?i)(mp3)\"");
		regExAll = new Regex("\"[\\w\\-]+\\.(?i)(png|jpg|jpeg|txt|svg|mp3)\"");
    }

    /// <summary>
    /// Collects each distinct quoted file name the pattern finds in jsonString and lists the files
    /// of every folder in paths without regard to case. It then reports whether each name exists in
    /// any of those folders. A null jsonString gives false.
    /// </summary>
    private bool DoAllFilesMatchAtPath(Regex rx, List<String> paths, List<String> list, bool verbose = false)
    {
        if (jsonString == null)
            return false;
        
        bool matchAll = true;
		MatchCollection matches = rx.Matches(jsonString);

		Hashtable fileMatchesHt = new Hashtable();

       	foreach (Match e in matches) {
			string val = e.Value;
			if (!fileMatchesHt.Contains(val)) {
				fileMatchesHt.Add(val, val);
			}
        }
        // Folders are listed only when the JSON names at least one file; with no matches the
        // result stays true.
        Hashtable existingFilesHt = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
        if (fileMatchesHt.Count > 0)
        {
			foreach (string path in paths) {
				string[] files = Storage.GetFileNamesList(path, null);
	            if (files != null) {
	                foreach (string file in files)
	                {
	                    if (!existingFilesHt.Contains(file)) {
							existingFilesHt.Add(file, path);
						}
	                }
	            }
			}
        }
        foreach (DictionaryEntry fileMatch in fileMatchesHt)
        {
            string fmWithQuotes = fileMatch.Key.ToString();
            // Strips the surrounding quotes, so a match of "a.png" with its quotes becomes a.png.
            string fm = fmWithQuotes.Substring(1, fmWithQuotes.Length-2);
            if (!existingFilesHt.Contains(fm))
            {
                if ((this.WasDownloaded && !isSystem) || verbose) {
                    Dbg.LogDevWarning("DoAllFilesMatchAtPath missing file: " + fm, "missing file on disk: " + fm, "DoAllFilesMatchAtPath", true);
				}
				// The reported path is always built from the first folder, even when several
				// folders were searched.
				var fpath = paths[0] + fm;
                // Files already recorded as an HTTP error for this JSON timestamp are not counted
                // as missing, so one failing file doesn't force endless redownloads.
                if (Settings.IsHttpErrorForAsset(fpath, assetsMeta[(int)AssetType.jsonFile].remoteTs)) {
					continue;
				}
				// With a list every missing file is collected and the scan goes on; without one
				// the scan stops at the first miss.
				if (list != null) {
					list.Add(fpath);
					matchAll = false;
				} else {
					matchAll = false;
					break;
				}
            }
        }
        return matchAll;
    }

	/// <summary>
	/// Stored JSON is passed back at once; otherwise the callback runs when Storage.GetString
	/// delivers the file.
	/// </summary>
	public void GetLessonJson(StringCallback callback)
	{
		if (!string.IsNullOrEmpty(jsonString)) {
			callback(jsonString);
		} else {
			Storage.GetString(this.jsonPath, (s) => callback(s));
		}
	}

	/// <summary>
	/// Warnings are sent only for lessons marked downloaded, since a missing file is expected
	/// before download.
	/// </summary>
	public bool IsLocalJsonPresent()
	{
		bool present = true;
		if (!string.IsNullOrEmpty(this.jsonPath)) {
			if (!Storage.FileExists(this.jsonPath)) {
			    if (this.WasDownloaded) Dbg.SendEventOnWarning("missing file on disk", Storage.GetFileName(this.jsonPath), "assets", language, number, 0, "", CyvibexController.isSandboxExist);
				present = false;
			}
		} else {
			if (this.WasDownloaded) Dbg.SendEventOnWarning("path not set", "lesson.jsonPath", "assets", language, number, 0, "", true);
			present = false;
		}
		return present;
	}

	/// <summary>
	/// Synthetic lessons pass at once, and LoadAllFromWeb makes every check fail so nothing is read
	/// from disk. Image and audio kinds compare the files named in the JSON with the matching
	/// folders, and streamed kinds are skipped and count as present. Missing files go into list
	/// when one is given.
	/// </summary>
	public bool AreAllFilesForAssetTypePresent(AssetType type, List<String> list = null, bool verbose = false)
    {
        if (this.isSynthetic)
            return true;

        if (Settings.LoadAllFromWeb)
        {
            return false;
        }
        
        bool matchAll = true; // for when verbose = true and list != null

        switch(type) {
        case AssetType.jsonFile:
			matchAll = IsLocalJsonPresent();
			if (matchAll && string.IsNullOrEmpty(jsonString)) // if json was not generated remoteley (sys lesson) need to get it from local file
				matchAll = UpdateFromJson(Storage.ReadString(jsonPath), TaskParsing.NoTaskParsing);
			break;
		case AssetType.imagesZip:
		case AssetType.imagesLocalizedZip:
			// Streamed images are fetched on demand, so their absence on disk is not a failure.
			if (downloadMethod == DownloadMethod.filesStreamImages || downloadMethod == DownloadMethod.filesStreamAll)
				break;
			
			// The lesson's cover image for the current resolution must exist. System lessons and
			// lessons without a cover file name are exempt.
			if (!isSystem && !string.IsNullOrEmpty(Storage.GetFileName(this.imagePath)) && !Storage.FileExists(this.imagePath))
			{
				if (this.WasDownloaded || verbose)
					Debug.LogWarning("Lesson " + language + "_" + number + " doesn't have image path " + this.imagePath + " needed for current resolution!! Need to redownload.");
				
				matchAll = false;
			}
			
			// Check if all files from lesson json are present
			if (matchAll && DoAllFilesMatchAtPath(regExImages, new List<string>() {this.rasterImagesPath}, list, verbose)
				&& DoAllFilesMatchAtPath(regExSvg, new List<string>() {this.vectorImagesPath}, list, verbose))
				matchAll = true;
			else
				matchAll = false;
			break;
		case AssetType.audiosZip:
		case AssetType.audiosLocalizedZip:
		case AssetType.spineAudiosZip:
			if (downloadMethod == DownloadMethod.filesStreamAudio || downloadMethod == DownloadMethod.filesStreamAll)
				break;
			
			if (matchAll && DoAllFilesMatchAtPath(regExAudio, new List<string>() { this.audiosPath }, list, verbose))
				matchAll = true;
			else
				matchAll = false;
			break;
		// The combined check used by AreAllFilesPresent picks a pattern covering only what is not
		// streamed. filesStreamImages checks only mp3 names, filesStreamAudio every image
		// extension, and zips or files everything. With both streamed nothing is checked and the
		// result is true.
		case AssetType.assetsAmount:
			bool needImages = downloadMethod == DownloadMethod.filesStreamImages || downloadMethod == DownloadMethod.filesStreamAll;
			bool needAudio = downloadMethod == DownloadMethod.filesStreamAudio || downloadMethod == DownloadMethod.filesStreamAll;

			if (needImages & needAudio)
				break;
			
			Regex regEx = needImages ? regExAudio : (needAudio ? regExAllImages : regExAll);

			if (!needImages && !isSystem && !string.IsNullOrEmpty(Storage.GetFileName(this.imagePath)) && !Storage.FileExists(this.imagePath))
			{
				if (this.WasDownloaded || verbose)
					Debug.LogWarning("Lesson " + language + "_" + number + " doesn't have image path " + this.imagePath + " needed for current resolution!! Need to redownload.");
				
				matchAll = false;
			}
			
			// Check if all files from lesson json are present
			if (matchAll && DoAllFilesMatchAtPath(regEx, new List<string>() { this.rasterImagesPath, this.vectorImagesPath, this.audiosPath }, null, verbose))
				matchAll = true;
			else
				matchAll = false;
			break;
		default:
			break;
		}
		// Reports the missing files, joined with semicolons, only for downloaded non-system
		// lessons or in verbose mode.
		if (!matchAll && list != null && list.Count > 0)
        {
            if ((this.WasDownloaded && !isSystem) || verbose)
            {
				string s = "";
				foreach (string f in list)
				{
					s += Storage.GetFileName(f) + ";";
				}
                Dbg.SendEventOnWarning("missing files on disk", Storage.GetFileName(list[0]), "assets", language, number, 0, s, this.WasDownloaded && CyvibexController.isSandboxExist);
            }
        }

		return matchAll;
	}

	/// <summary>
	/// The fast path trusts the memo as long as the JSON file and, except for system lessons, the
	/// cover image still exist. A failed full check clears the persisted downloaded flag through
	/// the WasDownloaded setter.
	/// </summary>
	public bool AreAllFilesPresent()
    {
        if (AreAllFilesPresentReturnedTrue && Storage.FileExists(jsonPath) && (Storage.FileExists(imagePath) || isSystem)) {
			return true;
		}

        bool result = (AreAllFilesForAssetTypePresent(AssetType.jsonFile, null) && AreAllFilesForAssetTypePresent(AssetType.assetsAmount, null));
		if (!result) {
            WasDownloaded = false;
		} else {
			AreAllFilesPresentReturnedTrue = true;
		}
		return result;
    }

    public bool IsDownloadingNow
    {
        get {
		    return !Settings.LoadAllFromWeb && !this.isSynthetic && DownloadLessonAssetsController.IsDownloading(this);
		}
    }

    public bool WasDownloaded
    {
        // Any one of these is enough. The setter writes the persisted list for the current
        // language but leaves the file-check memo as it is.
        get { return (Settings.LoadAllFromWeb || isSynthetic || this.IsAssetsDownloaded || AreAllFilesPresentReturnedTrue); }
		set { SetAndSaveAssetsDownloadedForLang(this.number, Settings.Language, value); }
    }

	public bool IsDownloaded
    {
		// Stricter than WasDownloaded: the saved JSON version must match and AreAllFilesPresent
		// must pass, which may scan folders on disk.
		get { return (Settings.LoadAllFromWeb || this.isSynthetic || (this.IsAssetsDownloaded && jsonPath != null && !NeedJsonUpdate && AreAllFilesPresent())); }
		set { WasDownloaded = value;}
    }


    /// <summary>
    /// downloadLast is true when a specific index is given or only not-downloaded lessons are
    /// wanted. A download starts when the found lesson isn't downloaded and its result isn't done
    /// or empty, or when it needs y7 images. System lessons are then loaded with downloading on.
    /// The result tells only whether a regular lesson download was started.
    /// </summary>
    public static bool DownloadNextAvailableLesson(int lessonIdx, bool notDownloaded = false)
    {
        if (Settings.LoadAllFromWeb)
        {
            return true;
        }

		bool downloadLast = lessonIdx > -1 || notDownloaded;
        Lesson lesson = GetNextAvailableLesson(lessonIdx, notDownloaded);
        bool hasFoundLesson = false;
		if (lesson != null) {
			if ((!lesson.WasDownloaded && !LessonResult.IsDoneOrEmpty(lesson.number)) || lesson.IsNeedDownloadForY7) {
				DownloadLessonAssetsController.InitializeDownload(lesson, downloadLast, true, 
					OnFirstAvailableLessonDownloadFinished, 0, null);
				hasFoundLesson = true;
			}
		}
		LoadSystemLessonsFromJson();
		return hasFoundLesson;
    }

	/// <summary>
	/// Passed as the finish callback and intentionally empty here.
	/// </summary>
	public static void OnFirstAvailableLessonDownloadFinished(int lessonNumber, string lessonLanguage, bool isSuccess) {
	}

	/// <summary>
	/// True only when the enableY7 feature is on, the y7 setting for this lesson is below 1 and the
	/// lesson JSON listed y7 images.
	/// </summary>
	public bool IsNeedDownloadForY7 {
		get {
			return Features.HasFlag("enableY7")
				&& Settings.IntValueForKey("y7", "l" + number, -1) < 1 
				&& imageY7List != null;
		}
	}

	/// <summary>
	/// Runs until nothing is left to fetch, checking once per real-time second. Each new search
	/// starts after the last handled index, and the found lesson is made current, which moves
	/// currentTag so the search follows tag order. A download starts only while fewer than 4 run at
	/// once. When no next lesson is found and DownloadNextAvailableLesson starts nothing, the loop
	/// ends.
	/// </summary>
	public static IEnumerator PredownloadAllAvailableLessonsIe()
	{
		int curDownloadingLessonIdx = -1;
		int curDownloadingLessonIdxLast = -2;
		Lesson lesson = null;
		while (true) {
			// The search repeats only after the index has moved on, so the same lesson isn't
			// searched for again while its download is pending.
			if (curDownloadingLessonIdx != curDownloadingLessonIdxLast) {
				lesson = Lesson.GetNextAvailableLesson(curDownloadingLessonIdx, true);
				if (lesson != null) {
					lesson.SetCurrent(lesson.groupNameWhenLessonFoundAsNext);
					curDownloadingLessonIdxLast = curDownloadingLessonIdx;
				}
			}
			if (lesson != null && DownloadLessonAssetsController.TotalConcurrentDownloads(0) < 4) {
				if (!lesson.WasDownloaded) {
					DownloadLessonAssetsController.InitializeDownload(lesson, true, true, null, 0, null);
				}
				curDownloadingLessonIdx = lesson.index;
			}
			yield return new WaitForSecondsRealtime(1f);
			if (lesson == null) {
				if (!DownloadNextAvailableLesson(-1, true))
					break;
				curDownloadingLessonIdx = -1;
			}
		}
	}

	/// <summary>
	/// A developer check over each visible non-system lesson. It flags titles and subtitles where a
	/// colon follows a digit but braces are missing, and shows all hits in one dialog. Example:
	/// "John 3:16" is flagged and "{John 3:16}" is not. Titles are stored only in developer mode,
	/// so outside it nothing is found.
	/// </summary>
	public static IEnumerator FindBrokenBiblRefIe()
	{
		var sunTextsObjs = new List<GameObject>();

		Action<string, int> textAnalyzer = (string text, int taskId) => {
			if (!string.IsNullOrEmpty(text)) {
				int idx = text.IndexOf(':');
				if (idx > 0 && Char.IsNumber(text.Substring(idx - 1, 1)[0])) {
					if (text.IndexOf('{') <= -1 || text.IndexOf('}') <= -1) {
						ISunText sunText = UTextCreate.CreateUiTextGO(CyvibexController.oObjects, "Sub", true);
						sunText.Init(new Vector2(CyvibexController.ScreenWidth * 0.85f, CyvibexController.padding * 3), 10, 30, ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault], "", TextAnchor.MiddleCenter, new Vector2(0.5f, 1f));
						sunText.text = text + "   taskId = " + (taskId).ToString();
						sunText.transf.position = new Vector3(0,0,-1);
						sunText.AddBoxCollider();
						sunTextsObjs.Add(sunText.gameObj);
					}
				}
			}
		};

		bool isJsonGetted;
		for (int j = 0; j < Lesson.Count; j++) {
			Lesson lesson = GetLessonByIndex(j);
			if (lesson == null || !lesson.IsVisibleAlways || lesson.isSystem)
				continue;
			isJsonGetted = false;
			lesson.GetLessonJson((json) => {
				if (!string.IsNullOrEmpty(json)) {
					if (lesson.UpdateFromJson(json, TaskParsing.PartialTaskParsing)) {
						if (lesson.SomePropertiesOfTasks != null) {
							foreach (SomeTaskProperties stp in lesson.SomePropertiesOfTasks) {
								if (stp.taskId > 0) {
									textAnalyzer(stp.subtitle, stp.taskId);
									textAnalyzer(stp.title, stp.taskId);
								}
							}
						}
					} else {
                        Debug.LogWarning("Damaged lesson JSON!!");
					}
				}
				isJsonGetted = true;
			});
			// Waits frame by frame until the JSON callback has run, so lessons are checked one at
			// a time.
			while (!isJsonGetted) {
				yield return null;
			}
		}
		if (sunTextsObjs.Count > 0) {
			DialogM.Show(sunTextsObjs, "", "Wrong ref in title, subtitles", new string[] { "OK" }, true, true, true);
		} else {
			DialogM.Show("info", "", "Wrong bibleRef in title, subtitle not found!", new string[] { "OK" }, true, false, false);
		}
	}

    public static void DownloadFirstAvailableLesson()
    {
        DownloadNextAvailableLesson(-1);
    }

    public void PredownloadNextLesson()
    {
        DownloadNextAvailableLesson(this.index);
    }

    public ulong RemoteIconVersion
    {
        get { return (this.isSynthetic ? 0 : assetsMeta[(int)AssetType.iconFile].remoteTs); }
    }

    public ulong LocalIconVersion
    {
        get { return (this.isSynthetic ? 0 : assetsMeta[(int)AssetType.iconFile].cachedTs); }
    }

    /// <summary>
    /// Setting false on a non-synthetic lesson stores the remote icon timestamp as cached, which
    /// makes the getter false.
    /// </summary>
    public bool NeedIconUpdate
    {
        get { return (RemoteIconVersion > LocalIconVersion); }
        set { if (!value && !isSynthetic) AssetTypeFullyDownloaded(AssetType.iconFile);}
    }

	/// <summary>
	/// The saved version must equal the current one in full; if it does, a missing local JSON file
	/// still forces an update.
	/// </summary>
	public bool NeedJsonUpdate
	{
		get {
			LessonVersion localVersion = Settings.SavedVersionForLesson(this);
			bool needUpdate = (localVersion == null || !localVersion.Equals(this.version));
			if (needUpdate)
				Debug.Log("Lesson #" + number + "_" + language + " (v" + version + ") needs JSON update.");
			if (!needUpdate) {
				needUpdate = !IsLocalJsonPresent();
			}
			return needUpdate;
		}
	}

	/// <summary>
	/// Only major and minor parts are compared. Example: saved 2.3 against 2.4 gives true, while a
	/// change in any other part does not.
	/// </summary>
	public bool NeedLocalizedAssetsUpdate
	{
		get { 
			LessonVersion localVersion = Settings.SavedVersionForLesson(this);
			bool needUpdate = (localVersion == null || localVersion.minor != this.version.minor || localVersion.major != this.version.major);
			if (needUpdate)
				Debug.Log("Lesson #" + number + "_" + language + " (v" + version + ") needs localized assets update: " + Convert.ToString(needUpdate) + ".");
			return needUpdate;
		}
	}

	/// <summary>
	/// Only the major part matters, so shared assets are refetched less often than localized ones.
	/// </summary>
	public bool NeedAssetsUpdate
	{
		get {
			LessonVersion localVersion = Settings.SavedVersionForLesson(this);
			bool needUpdate = (localVersion == null || localVersion.major != this.version.major);
			string mayBeNullLocalVerString = (localVersion == null ? "NULL" : localVersion.ToString());
			if (needUpdate)
				Debug.Log("Lesson #" + number + "_" + language + " (v" + version + "!=" + mayBeNullLocalVerString + ") needs assets update: " + needUpdate.ToString());
			return needUpdate;
		}
	}

	/// <summary>
	/// Always false.
	/// </summary>
	public bool DownloadAllFromWeb {
		get { return false; }
	}

	public TaskScript CurrentTaskScript {
		set { _currentTaskScript = value; }
		get { return _currentTaskScript; }
	}

	private static void ClearSystemLessons() {
		sysLessonsLanguage = "";
		systemLessonsMap.Clear();
		systemTaskDic.Clear();
		systemScene2LessonsMap.Clear();
	}

	/// <summary>
	/// Real-time seconds since startup of the last sequential system download; -1 until one starts.
	/// </summary>
	private static float lastTimeSysLessonsDownloaded = -1f;
	/// <summary>
	/// If a system download is already running for the current language it returns false, and for
	/// another language it cancels all downloads first. Both scene maps are cleared and refilled as
	/// system lesson JSON is parsed again. Returns false when there are no system lessons,
	/// otherwise true.
	/// </summary>
	public static bool LoadSystemLessonsFromJson(bool doDownload = true) {
        if (DownloadLessonAssetsController.isSysLessonsDownloadInProgress) {
            if (sysLessonsLanguage == Settings.Language) {
                return false;
            } else {
                DownloadLessonAssetsController.CancelAllDownloads(true);
            }
        }
        // firstDownload is true only when the same language was downloaded less than 300 seconds
        // ago; then timestamp drift alone doesn't cause a new download.
        float time = Time.realtimeSinceStartup;
        // downloads not often then every 5 minutes, when changing lang
        bool firstDownload = sysLessonsLanguage == Settings.Language && lastTimeSysLessonsDownloaded >= 0f && time - lastTimeSysLessonsDownloaded < 300;
        sysLessonsLanguage = Settings.Language;
        systemTaskDic.Clear();
        systemScene2LessonsMap.Clear();
        if (systemLessonsMap.Count == 0) {
            return false;
        }

        List<Lesson> lessonForSequentialDownload = new List<Lesson>();
		foreach(var entry in systemLessonsMap) {
			Lesson l = entry.Value;
			if (l == null)
				continue;
			
            // Index 0 is AssetType.jsonFile. The absolute difference is taken because ulong
            // subtraction cannot go below zero.
            ulong remoteTs = l.assetsMeta[0].remoteTs;
            ulong localTs = l.assetsMeta[0].cachedTs;
            ulong diff = (remoteTs > localTs ? remoteTs - localTs : localTs - remoteTs);
			bool wasDownloaded = l.IsDownloaded;
			// A lesson is fetched when it is missing, when its timestamps differ by more than 12
			// outside the recent-download window, or always on web platforms.
			if (!wasDownloaded || (diff > 12 && !firstDownload) || CommonUtils.IsWebPlatform()) {
				if (doDownload)
					Dbg.Log("Will dnld sys less " + l.number + ": wasDnld=" + wasDownloaded + ", tsDiff=" + diff, Color.yellow, false);
				// Priority 5 lessons start their own download at once and are finished with
				// isUpdate true; the rest wait for the sequential queue.
				if (l.downloadPriority == 5) {
					Dbg.Log("Download DefaultMusic less " + l.number + ": wasDnld=" + wasDownloaded + ", tsDiff=" + diff, Color.yellow, false);
					DownloadLessonAssetsController.InitializeDownload(l, true, true, (n, lg, s) => OnSystemLessonDownloadFinished(n, lg, s, true), l.downloadPriority, null);
				} else
					lessonForSequentialDownload.Add(l);
			}
			// Lessons already on disk are parsed now so their scenes are ready without waiting for
			// any download.
			if (wasDownloaded) {
				OnSystemLessonDownloadFinished(l.number, l.language, true, CyvibexController.isWebGl);
			}
		}
		// The time is stamped only when a sequential download actually starts, so the 300-second
		// window counts from there.
		if (doDownload && lessonForSequentialDownload.Count > 0) {
			DownloadLessonAssetsController.StartDownloadingSystemLessons(lessonForSequentialDownload, OnSystemLessonDownloadFinished);
			lastTimeSysLessonsDownloaded = time;
		}
		return true;
	}

	/// <summary>
	/// A scene is downloaded only if some parsed system task registered it and that lesson is
	/// downloaded.
	/// </summary>
	public static bool IsSystemSceneDownloaded(CyvibexController.SystemLesson sceneName)
	{
		if (!systemScene2LessonsMap.ContainsKey(sceneName)) {
			return false;
		}
		return systemScene2LessonsMap[sceneName].WasDownloaded;
	}

    public static bool IsSystemSceneReady(CyvibexController.SystemLesson sceneName) {
		return systemTaskDic.ContainsKey(sceneName) && IsSystemSceneDownloaded(sceneName);
	}

	public static bool IsSystemSceneExist(CyvibexController.SystemLesson sceneName) {
		return systemTaskDic.ContainsKey(sceneName);
	}

	/// <summary>
	/// Stored JSON text wins; the file is read only when no text is held.
	/// </summary>
	public static string GetLocalLessonJson(Lesson lesson)
	{
		string json = lesson.jsonString;
		if (!string.IsNullOrEmpty(lesson.jsonPath) && Storage.FileExists(lesson.jsonPath) && string.IsNullOrEmpty(json)) { // json not generated remoteley
			json = Storage.ReadString(lesson.jsonPath);
		}
		return json;
	}

    /// <summary>
    /// Finished downloads for a lesson that has left the map or belongs to another language are
    /// ignored. Full parsing fills the scene maps, then the scene data is preloaded.
    /// </summary>
    public static void OnSystemLessonDownloadFinished(int lessonNumber, string lessonLanguage, bool isSuccess, bool isUpdate)
    {
		if (systemLessonsMap.ContainsKey(lessonNumber) && systemLessonsMap[lessonNumber].language == Settings.Language) {
    		if (isSuccess) {
				Lesson l = systemLessonsMap[lessonNumber];
				if (l != null) {
					string json = GetLocalLessonJson(l);
					if (!string.IsNullOrEmpty(json)) {
						l.UpdateFromJson(json, TaskParsing.FullTaskParsing);
						PreloadSystemLessons(l, isUpdate);
					}
				}
    		}
    	}
    }

	/// <summary>
	/// The encourage scene's entry is "number/taskId", and the part after the slash becomes the id.
	/// Example: "12/345" gives 345. The default music path is the lesson's audio folder plus its
	/// background music name.
	/// </summary>
	private static void PreloadSystemLessons(Lesson l, bool isUpdate = false)
	{
        if (!EncourageData.IsLoaded || isUpdate) {
			if (systemScene2LessonsMap.ContainsKey(CyvibexController.SystemLesson.EncourageScene)
				&& systemScene2LessonsMap[CyvibexController.SystemLesson.EncourageScene].number == l.number) {
			    if (l.IsDownloaded) {
					var idAndTaskId = systemTaskDic[CyvibexController.SystemLesson.EncourageScene];
                    int encouragementId = Int32.Parse(idAndTaskId.Substring(idAndTaskId.IndexOf('/') + 1));
                    EncourageData.SetAudioData(l, encouragementId);
			    }
            }
		}
		if (systemScene2LessonsMap.ContainsKey(CyvibexController.SystemLesson.DefaultMusic)
		    && systemScene2LessonsMap[CyvibexController.SystemLesson.DefaultMusic].number == l.number) {
		    CyvibexController.backgrdMusicController.SetDefaultMusic(l.audiosPath + l.backgroundMusicName, l.lessonTs, isUpdate);
		}
	}

    /// <summary>
    /// Reads the local file only when no JSON text is held, and gives false when that file is
    /// missing.
    /// </summary>
    public bool UpdateFromLocalStorage()
    {
        string json = jsonString;
        if (string.IsNullOrEmpty(jsonString) && !string.IsNullOrEmpty(jsonPath))
        {
            if (!IsLocalJsonPresent())
            {
                return false;
            }
            json = Storage.ReadString(jsonPath);
        }

        return UpdateFromJson(json, TaskParsing.PartialTaskParsing); // parse only general lesson data, full tasks parsing will be used when needed
    }

	/// <summary>
	/// Localized kinds read the same zip node with _localized key suffixes. An empty resolution
	/// means plain values; otherwise sizes and created_ts are objects keyed by resolution. Example:
	/// imagesLocalizedZip with resolution R reads name_localized, sizes_localized[R] and
	/// created_ts_localized[R]. An unparsable timestamp leaves remoteTs at 0.
	/// </summary>
	public void UpdateAssetMetaFromJson(JSONNode zipNode, AssetType type, string resolution, string path)
	{
		string sufix;
		switch(type) {
		case AssetType.imagesLocalizedZip:
		case AssetType.audiosLocalizedZip:
			sufix = "_localized";
			break;
		default:
			sufix = "";
			break;
		}

		bool sizesIsArray = string.IsNullOrEmpty(resolution);

        assetsMeta[(int)type].name = zipNode["name" + sufix].Value;
        assetsMeta[(int)type].size = (sizesIsArray ? zipNode["size" + sufix].AsInt : zipNode["sizes" + sufix][resolution].AsInt);
        assetsMeta[(int)type].path = path;
		ulong.TryParse((sizesIsArray ? zipNode["created_ts" + sufix].Value : zipNode["created_ts" + sufix][resolution].Value), out assetsMeta[(int)type].remoteTs);
	}

    /// <summary>
    /// Identical text with NoTaskParsing returns true at once, and changed text clears the
    /// file-check memo. Header fields are parsed again when the text changed, or when tasks are
    /// wanted on a non-synthetic lesson. Task parsing follows. It returns false only when the text
    /// fails to parse.
    /// </summary>
    public bool UpdateFromJson(string lessonJson, TaskParsing taskParsing = TaskParsing.NoTaskParsing)
    {
		bool jsonSameAsPrevious = (!string.IsNullOrEmpty(jsonString) && jsonString.Equals(lessonJson)); // avoid reparsing json that has not changed

		if (jsonSameAsPrevious && taskParsing == TaskParsing.NoTaskParsing) 
			return true;

		if (!jsonSameAsPrevious)
			AreAllFilesPresentReturnedTrue = false; // need recheck

		SimpleJSON.JSONNode obj = null;
		try
		{
			obj = SimpleJSON.JSONNode.Parse(lessonJson);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Error while parsing lesson JSON: “" + e.Message + "”.");
		}
		if (obj == null)
			return false;

		if (!jsonSameAsPrevious || (taskParsing != TaskParsing.NoTaskParsing && !isSynthetic))
		{
			jsonString = lessonJson;
			
			// The lesson's ts becomes both lessonTs and the persisted cached timestamp of the JSON
			// asset, so parsing also marks the JSON as current.
			ulong.TryParse(obj["ts"].Value, out lessonTs);
			assetsMeta[(int)AssetType.jsonFile].cachedTs = lessonTs;
			this.StoreCachedTimestamp(AssetType.jsonFile, assetsMeta[(int)AssetType.jsonFile].cachedTs);
			
			title = obj["title"].Value;
			if (title == "null")
				title = string.Empty;

			string bestRes = Settings.BestResolution;
            JSONNode images = obj["multimedia"]["images"];
            JSONNode imagesZip = images["zip"];
			JSONNode imagesY7 = obj["y7"];
			if (imagesY7 != null && imagesY7.IsArray) {
				imageY7List = new string[imagesY7.AsArray.Count];
				for (int i = 0; i < imagesY7.AsArray.Count; ++i) {
					imageY7List[i] = imagesY7.AsArray[i].Value;
				}
			}

			// Images come from the folder for the best resolution of this device; a missing entry
			// falls back to the 320 folder of this lesson.
			rasterImagesPath = images["raster"]["paths"][bestRes].Value;
			if (string.IsNullOrEmpty(rasterImagesPath))
			{
				rasterImagesPath = "/lessons/images/raster/" + number + "/320/";
				
				Debug.LogWarning("Unable to get raster images path: ");
			}

			vectorImagesPath = images["vector"]["path"].Value;
			if (string.IsNullOrEmpty(vectorImagesPath))
			{
				Debug.LogWarning("Unable to get vector images path: ");
			}

			JSONNode audio = obj["multimedia"]["audio"];
			JSONNode audioZip = audio["zip"];
            audiosPath = audio["path"].Value;
			string bgAudio = obj["bg_audio"][CommonUtils.GetAudioFormatExtension()].Value;
			backgroundMusicName = !string.IsNullOrEmpty(bgAudio) ? bgAudio : string.Empty;

			JSONNode add_data = obj["additional_data"];
			// The first lesson flagged as default music registers the DefaultMusic scene; later
			// ones are ignored.
			if(add_data["default_music"].AsBool) {
				var dfltMsSystLesson = CyvibexController.SystemLesson.DefaultMusic;
				if (!systemTaskDic.ContainsKey(dfltMsSystLesson)) {
					systemTaskDic.Add(dfltMsSystLesson, number + "/");
					systemScene2LessonsMap.Add(dfltMsSystLesson, this);
				}

			}
			// Both image kinds read the same zip node and share the raster folder; both audio
			// kinds do likewise with the audio folder.
			UpdateAssetMetaFromJson(imagesZip, AssetType.imagesZip, bestRes, rasterImagesPath);
			UpdateAssetMetaFromJson(imagesZip, AssetType.imagesLocalizedZip, bestRes, rasterImagesPath);
			UpdateAssetMetaFromJson(audioZip, AssetType.audiosLocalizedZip, "", audiosPath);
			UpdateAssetMetaFromJson(audioZip, AssetType.audiosZip, "", audiosPath);
			string spineZip = obj["spine_audio_zip"].Value;
			if (!string.IsNullOrEmpty(spineZip))
			{
				AssetType type = AssetType.spineAudiosZip;
				assetsMeta[(int)type].name = spineZip;
				assetsMeta[(int)type].size = obj["spine_audio_zip_size"].AsInt;
				assetsMeta[(int)type].path = audiosPath;
				ulong.TryParse(obj["spine_audio_zip_ts"].Value, out assetsMeta[(int)type].remoteTs);
			}

			// Each content entry must be an array whose second element holds the timestamp.
			// Example: {"a": [x, "17"]} maps a to 17.
			JSONNode multimediaZipContent = audioZip["content"];
			if (!multimediaZipContent.IsNull && multimediaZipContent.IsObject) {
                musicSceneAudiosTs = new Hashtable();
				foreach(KeyValuePair<string, JSONNode> item in multimediaZipContent.AsObject) {
					if (string.IsNullOrEmpty(item.Key) || !item.Value.IsArray)
						continue;
					ulong ts = 0;
					ulong.TryParse(item.Value.AsArray[1].Value, out ts);
					musicSceneAudiosTs.Add(item.Key, ts);
				}
			}

			// imagePath changes only when the JSON names a raster cover, so an earlier value stays
			// otherwise.
			if (!string.IsNullOrEmpty(obj["image"]["raster"].Value))
			{
				imagePath = rasterImagesPath + obj["image"]["raster"].Value;
			}

			JSONNode voiceover = obj["voiceover"];
			if (voiceover != null && !voiceover.IsNull) {
				string ext = CommonUtils.GetAudioFormatExtension();
				if (voiceover[ext] != null && !voiceover[ext].IsNull) {
					voiceoverAudioPath = audiosPath + voiceover[ext].Value;
				}
			}

            string TextStyle = obj["text_style"].Value;
            if (!string.IsNullOrEmpty(TextStyle))
            {
                switch (TextStyle)
                {
                    case "dark":
                        this.textStyle = InfoStyle.Dark;
                        break;
                    case "light":
                        this.textStyle = InfoStyle.Light;
                        break;
                    default:
                        break;
                }
            }

			// JSON null values become empty strings so color parsing downstream gets no null.
			this.titleColorHex = (obj["title_color"].IsNull ? "" : obj["title_color"].Value);
			this.subtitle = (obj["subtitle"].IsNull ? "" : obj["subtitle"].Value);
			this.subtitleColorHex = (obj["subtitle_color"].IsNull ? "" : obj["subtitle_color"].Value);
            this.overlayStartColorHex = (obj["overlay_start"].IsNull ? "" : obj["overlay_start"].Value);
			this.overlayEndtColorHex = (obj["overlay_end"].IsNull ? "" : obj["overlay_end"].Value);

			string StarColorStyle = obj["star_style"].Value;
			if (!string.IsNullOrEmpty(StarColorStyle))
			{
				switch (StarColorStyle)
				{
					case "dark":
						this.starStyle = InfoStyle.Dark;
						break;
					case "light":
						this.starStyle = InfoStyle.Light;
						break;
					default:
						break;
				}
			}
		}
		if (taskParsing != TaskParsing.NoTaskParsing) {
			UpdateTasksFromJson(obj, taskParsing);
		}
        return true;
    }

	public string SpineAudioZipName {
		get {
			AssetType type = AssetType.spineAudiosZip;
			return assetsMeta[(int)type].name == null ? string.Empty : assetsMeta[(int)type].name;
		}
	}

	// only when full parsing is necessary, calls less frequently
	private void UpdateTasksFromJson(JSONNode obj, TaskParsing taskParsing) {
		// A lesson too new for the app gets neither tasks nor task properties.
		if (!AppVersionSuitable) {
			return;
		}
        if (taskParsing == TaskParsing.FullTaskParsing) {
            JSONNode bibleObj = obj["bible"];
            if (bibleObj != null) {
            	string bVersion = null;
            	// For languages other than en and ru the JSON's default_version is used when
            	// given; otherwise the user's chosen translation.
            	if (Settings.Language != "en" && Settings.Language != "ru" && bibleObj["default_version"] != null) {
                	bVersion = bibleObj["default_version"].Value;
                } else {
                	bVersion = Settings.BibleTranslation;
                }
                JSONNode keyVersesArray = obj["bible"]["key_verses"];
                if (keyVersesArray != null && keyVersesArray.IsArray)
                {
                    keyVerses = new BibleVerse[keyVersesArray.AsArray.Count];
                    for (int i = 0; i < keyVerses.Length; i++)
                    {
                        keyVerses[i] = new BibleVerse();
                        keyVerses[i].UpdateFromJson(keyVersesArray.AsArray[i], bVersion);
                    }
                }

                // bible_texts is read first, and verses_to_read is used when it is absent.
                JSONNode bibleVersesArray = obj["bible"]["bible_texts"];
                if (bibleVersesArray == null) {
                    bibleVersesArray = bibleObj["verses_to_read"];
                }
                if (bibleVersesArray != null && bibleVersesArray.IsArray) {
                    bibleTexts = new BibleVerse[bibleVersesArray.AsArray.Count];
                    for (int i = 0; i < bibleTexts.Length; i++) {
                        bibleTexts[i] = new BibleVerse();
                        bibleTexts[i].UpdateFromJson(bibleVersesArray.AsArray[i], bVersion);
                    }
                }
            }
            JSONNode showBibleVerseId = obj["show_bible_verse_id"];
            if (showBibleVerseId != null && showBibleVerseId.IsNumber) {
            	_forceShowBibleTextId = showBibleVerseId.AsInt;
            }
            
        }
        JSONNode tasksArray = obj["tasks"];
        if (tasksArray == null || !tasksArray.IsArray)
            return;

		// Task level detection
		Dictionary<string, string> levelTagsHt = new Dictionary<string, string>();
		// Collects the distinct tags of all tasks to find the lowest and highest level-N tags used
		// in the lesson.
		for (int i = 0; i < tasksArray.AsArray.Count; i++)
		{
			JSONNode tags = tasksArray.AsArray[i]["tags"];
			if (tags == null || !tags.IsArray) continue;
			for (int j = 0; j < tags.AsArray.Count; j++) {
				string tag = tags.AsArray[j].Value;
				if (!levelTagsHt.ContainsKey(tag)) {
					levelTagsHt.Add(tag, tag);
				}
			}
		}

		int maxLvl = 77; // whatever > difficultyLevels-1 will set lesson to a single level visibility
		int minLvl = 0;
		// With no level tags at all minLvl stays 0 and maxLvl 77.
		for (int i = Features.difficultyLevels-1; i >= 0; i--) { // try find max level tag of the lesson
			if (levelTagsHt.ContainsKey("level-" + i)) {
				maxLvl = i;
				break;
			}
		}
		for (int i = 0; i < Features.difficultyLevels; i++) { // try find min level tag of the lesson
			if (levelTagsHt.ContainsKey("level-" + i)) {
				minLvl = i;
				break;
			}
		}

		// Slot 0 is "all" in universal mode, else the level tag; slot 1 is the optional variant;
		// slot 2 exists only in developer mode.
		string[] taskLvlTags = new string[Settings.DeveloperMode ? 3 : 2];
		string[] optionalTaskLvlTags = new string[1];
		// Example: tags level-1 and level-3 with user level 0 give level-1, and user level 4 gives
		// level-3. Without level tags the user's level is kept.
		int lvl = Mathf.Max(minLvl, Mathf.Min(maxLvl, Settings.LevelOfDifficulty)); // clamp to max and min
		string lvlName = "level-" + lvl;
		taskLvlTags[0] = (Settings.IsUniversalLevel ? "all" : lvlName);
		taskLvlTags[1] = lvlName + "-opt";
		optionalTaskLvlTags[0] = taskLvlTags[1];
		if (Settings.DeveloperMode) {
			taskLvlTags[2] = "level-dev";
		}

        string[] TasksAtLevels = new string[tasksArray.AsArray.Count];
        somePropertiesOfTasks = new SomeTaskProperties[tasksArray.AsArray.Count];
        List<bool> TasksOptional = new List<bool>();
        // Some task elements needed even when parsing type.PartialTaskParsing
        bool[] needTaskVissualHack = new bool[tasksArray.AsArray.Count]; // visibility of tasks which we want to have a level not be filtered by level restriction
		bool[] needTaskVissualHackCantRead = new bool[tasksArray.AsArray.Count]; // bookkeeped version of needTaskVissualHack for tasks which are filtered only because of cant_read
        for (int i = 0; i < tasksArray.AsArray.Count; i++) 
        {
            JSONNode taskTags = tasksArray.AsArray[i]["tags"];
			// Version.TryParse leaves null on failure, and comparing a Version with null gives 1.
			// An empty or unparsable min_app_version therefore passes. max_app_version is tested
			// only when given.
			JSONNode taskMinAppVersionObj = tasksArray.AsArray[i]["min_app_version"];
			string taskMinAppVersion = taskMinAppVersionObj != null && taskMinAppVersionObj.IsString ? taskMinAppVersionObj.Value : string.Empty;
			Version appVersion;
			Version.TryParse(Settings.APP_VERSION, out appVersion);
			Version taskMinAppVersionActual;
			Version.TryParse(taskMinAppVersion, out taskMinAppVersionActual);
			var checkResult = appVersion.CompareTo(taskMinAppVersionActual);
			bool markVisible = checkResult >= 0;
			
            JSONNode taskMaxAppVersionObj = tasksArray.AsArray[i]["max_app_version"];
            string taskMaxAppVersion = taskMaxAppVersionObj != null && taskMaxAppVersionObj.IsString ? taskMaxAppVersionObj.Value : string.Empty;
            if (!String.IsNullOrEmpty(taskMaxAppVersion)) {
			    Version taskMaxAppVersionActual2;
			    Version.TryParse(taskMaxAppVersion, out taskMaxAppVersionActual2);
                checkResult = appVersion.CompareTo(taskMaxAppVersionActual2);
                markVisible = markVisible && checkResult <= 0;
            }

            int taskId = tasksArray.AsArray[i]["id"].AsInt;
            needTaskVissualHack[i] = markVisible;
			bool useDevMode = false; // this hides agressive tasks
            if (taskTags != null && taskTags.IsArray)
            {
                // Once a task has tags it is hidden unless a level tag matches.
                needTaskVissualHack[i] = false; // now rely on explicit setting of 'level-X' tags

				// In universal mode every version-suitable task is shown; otherwise a tag must
				// equal one of taskLvlTags.
				if (markVisible) {
					// Has the task been set to be visible on specific levels?
		            if (taskLvlTags[0] == "all") {
		                needTaskVissualHack[i] = true;
		            } else {
						for (int tagIdx = 0; tagIdx < taskTags.AsArray.Count; tagIdx++)
			            {
			                string taskTag = taskTags.AsArray[tagIdx].Value;
			                for (int j = 0; j < taskLvlTags.Length; j++)
			                {
			                    if (taskTag == taskLvlTags[j])
			                    {
			                        needTaskVissualHack[i] = true;
			                        break;
			                    }
			                }
			                // A task tagged with the optional level tag is marked optional only
			                // while the bonus panel feature is on.
			                for (int j = 0; j < optionalTaskLvlTags.Length; j++)
			                {
			                    if (taskTag == optionalTaskLvlTags[j] && Features.showBonusPanel)
			                    {
			                        useDevMode = true;
			                        break;
			                    }
			                }
			            }
		            }

		            // Some of those are used for filtering, so this should stay after it
		            // So, which levels are meant to have the task visible?
					for (int tagIdx = 0; tagIdx < taskTags.AsArray.Count; tagIdx++)
		            {
		                string taskTag = taskTags.AsArray[tagIdx].Value;
		                int lvlNumber;
		                // Reads the single character after the first dash as the level. Example:
		                // "level-2" and "level-2-opt" both add "2;", while "level-dev" fails the
		                // parse and adds nothing.
		                if (int.TryParse(taskTag.Substring(taskTag.IndexOf('-') + 1, 1), out lvlNumber))
		                {
							TasksAtLevels[i] += lvlNumber.ToString() + ";";
			                // Example: 5 levels and maxLvl 2 give diff 2, so a level-2 tag adds
			                // "2;3;4;" and the task also shows on the higher levels.
			                int diff = Features.difficultyLevels - 1 - maxLvl;
			                if (diff > 0 && lvlNumber == maxLvl) { // When can't find 'level-all' or 'level-dev' at least show it at max level
				                for (int j = 0; j < diff; j++) {
				                    TasksAtLevels[i] += (lvlNumber + j + 1).ToString() + ";";
				                }
				            }
		                }
		            }
	        	}
	        } else if (markVisible) { // No 'level-X' tags found, in that case show this task in all levels
	        	// Untagged tasks get every level including the universal one, e.g. "0;1;2;" with
	        	// three levels.
	        	for (int j = 0; j < Features.difficultyLevelsWithUniversal; j++)
					TasksAtLevels[i] += j.ToString() + ";";
	        }
	        TasksOptional.Add(useDevMode);
	        if (useDevMode)
	        {
	            isOptionalTasks = true;
	        }
	        
	        // SomeTaskProperties is a struct, so this is a copy that is written back into the
	        // array at the end of the loop.
	        SomeTaskProperties sP = somePropertiesOfTasks[i];
            JSONNode task = tasksArray.AsArray[i];
            sP.taskId = taskId;
            // Titles are kept only in developer mode, where FindBrokenBiblRefIe reads them.
            if (Settings.DeveloperMode) {
            	sP.subtitle = task["data"]["subtitle"].Value;
            	sP.title = task["data"]["title"].Value;
            }
            sP.points = task["points"].AsInt;
            sP.belongsToGroupId = task["group_task_id"] != null ? task["group_task_id"].AsInt : -1;
            JSONNode additionalData = task["additional_data"];
            sP.isResultHidden = additionalData != null && additionalData["result_hidden"] != null ? additionalData["result_hidden"].AsBool : false;
            sP.taskLevels = TasksAtLevels[i];
            sP.taskIsOptional = TasksOptional[i];
            sP.isVisible = needTaskVissualHack[i];
            if (!String.IsNullOrEmpty(task["flow"].Value))
            {
                switch (task["flow"].Value)
                {
                    case "preroll":
                        sP.flow = Task.Flow.Preroll;
                        break;
                    case "postroll":
                        sP.flow = Task.Flow.Postroll;
                        break;
                    default:
                        sP.flow = Task.Flow.Normal;
                        break;
                }
            }
            else
            {
                sP.flow = Task.Flow.Normal;
            }
            string legacyType = task["type"].Value;
            // In lessons with a course id, story tasks without a view and slideshows are worth no
            // points and are marked as camera tasks.
            if ((legacyType == "animated_story" && string.IsNullOrEmpty(task["data"]["view"].Value)) || legacyType =="slideshow") {
                if (!string.IsNullOrEmpty(this.btCourse)) {
                    sP.points = 0;
                    sP.isBibleTimeCam = true;
                }
            }

            // A known task_type in additional_data replaces the JSON type; an unknown one is
            // logged and ignored.
            string additData = task["additional_data"]["task_type"].Value;
            if (!String.IsNullOrEmpty(additData))
            {
                if (Task.GetTypeFromString(additData, false) != null)
                {
                    legacyType = additData;
                }
                else
                {
                    Dbg.LogWarning("Not exist Task with additional 'task_type' : " + additData);
                }
            }

            sP.type = Task.LegacyTaskRenaming(legacyType);

			// The additional_data value wins over the top-level cant_read value.
			bool isTaskWantHidden = false;
			if (task["cant_read"] != null) {
				isTaskWantHidden = task["cant_read"].AsBool;
			}
			if (task["additional_data"]["cant_read"] != null) {
				isTaskWantHidden = task["additional_data"]["cant_read"].AsBool;
			}
        	bool isCantReadHidden = Settings.HasFlag("cant_read");
			// Below level 1 with the cant_read flag set, only cant-read task types or tasks asking
			// to be hidden keep their visibility. hiddenByCantRead marks visible tasks dropped by
			// this. With the flag off visibility is unchanged and hiddenByCantRead copies it.
			if (Settings.LevelOfDifficulty < 1) {
				bool isTskLvlAllowHidden = (Task.CantReadType(sP.type) || isTaskWantHidden) & isCantReadHidden;
				needTaskVissualHackCantRead[i] = needTaskVissualHack[i] && !isTskLvlAllowHidden;
				needTaskVissualHack[i] = needTaskVissualHack[i] && (isTskLvlAllowHidden || !isCantReadHidden);
				sP.isVisible = needTaskVissualHack[i];
				sP.hiddenByCantRead = needTaskVissualHackCantRead[i];
			}
			somePropertiesOfTasks[i] = sP;
        }
        
        // Partial parsing stops here, having built task properties without Task objects.
        if (taskParsing == TaskParsing.PartialTaskParsing) {
			// Needed for “Lab” section filtering.
        	return;
        }
        tasks = new Task[tasksArray.AsArray.Count];
        Hashtable musicHt = new Hashtable();
        Hashtable spheresChooseAnswerHt = new Hashtable();
        Hashtable atmospheresHt = new Hashtable();
        for (int i = 0; i < tasksArray.AsArray.Count; i++)
        {
            Task task = null; // default null for ones not defined
            JSONNode node = tasksArray.AsArray[i];
            string taskType = Task.LegacyTaskRenaming(somePropertiesOfTasks[i].type);
            int taskId = node["id"].AsInt;
            bool isMusicScene = false;
            bool isSpheresScene = false;
            bool isAtmospheresScene = false;
            int musicSceneId = 0;
            int spheresSceneId = 0;
            int atmospheresSceneId = 0;
			JSONNode nodeAData = node["additional_data"];
			// Maps additional_data.type to a system scene; a later match overrides an earlier one.
			// Story, music and video types carry an id after the next underscore. Example:
			// "music_scene_3" gives id 3, while "music_default" has no underscore from position 11
			// on and keeps id 0.
			if (nodeAData != null) { // System lesson detection
				CyvibexController.SystemLesson sysLesName = CyvibexController.SystemLesson.None;
		        JSONNode nodeType = nodeAData["type"];
		        if (nodeType != null) {
		            // Which type string marks the encourage scene depends on
		            // EncourageData.newMode.
		            if (nodeType.Value == (EncourageData.newMode ? "encourage_data" : "encourage_scene")) {
		                sysLesName = CyvibexController.SystemLesson.EncourageScene;
		            }
		        }
		        
		        if (nodeType != null && nodeType.Value == ("share_scene")) {
		            sysLesName = CyvibexController.SystemLesson.ShareScene;
		        }
		        if (nodeType != null && nodeType.Value == ("rate_scene")) {
		            sysLesName = CyvibexController.SystemLesson.RateScene;
		        }
		        if (nodeType != null && nodeType.Value == ("welcome_scene")) {
		            sysLesName = CyvibexController.SystemLesson.WelcomeScene;
		        }
		        if (nodeType != null && nodeType.Value == ("notify_scene")) {
		            sysLesName = CyvibexController.SystemLesson.NotifyScene;
		        }
		        if (nodeType != null && nodeType.Value == ("paper_scene")) {
		            sysLesName = CyvibexController.SystemLesson.PaperScene;
		        }
                if (nodeType != null && nodeType.Value.IndexOf("story_scene") > -1) {
                    int idx = nodeType.Value.IndexOf('_', "story_scene".Length);
                    if (idx > -1 && idx < nodeType.Value.Length - 1) {
                        string storyId = nodeType.Value.Substring(idx + 1);
                        if (!string.IsNullOrEmpty(storyId)) {
                            Int32.TryParse(storyId, out spheresSceneId);
                        }
                    }
                    sysLesName = CyvibexController.SystemLesson.StoryScene;
                    isSpheresScene = true;
                }
		        if (nodeType != null && (nodeType.Value.IndexOf("music_scene") > -1 || nodeType.Value.IndexOf("music_default") > -1)) {
                    int idx = nodeType.Value.IndexOf('_', "music_scene".Length);
                    if (idx > -1 && idx < nodeType.Value.Length - 1) {
                        string musicId = nodeType.Value.Substring(idx + 1);
                        if (!string.IsNullOrEmpty(musicId)) {
                            Int32.TryParse(musicId, out musicSceneId);
                        }
                    }
		            sysLesName = CyvibexController.SystemLesson.MusicScene;
		            isMusicScene = true;
		        }
                if (nodeType != null && nodeType.Value.IndexOf("video_scene") > -1) {
                    int idx = nodeType.Value.IndexOf('_', "video_scene".Length);
                    if (idx > -1 && idx < nodeType.Value.Length - 1) {
                        string atmId = nodeType.Value.Substring(idx + 1);
                        if (!string.IsNullOrEmpty(atmId)) {
                            Int32.TryParse(atmId, out atmospheresSceneId);
                        }
                    }
                    sysLesName = CyvibexController.SystemLesson.VideoScene;
                    isAtmospheresScene = true;
                }
		        if (nodeType != null && nodeType.Value == ("lab_scene")) {
		            sysLesName = CyvibexController.SystemLesson.LabScene;
		        }
		        if (nodeType != null && nodeType.Value == ("shop_scene")) {
		            sysLesName = CyvibexController.SystemLesson.Shop;
		        }
		        if (nodeType != null && nodeType.Value == ("wizard_scene")) {
		            sysLesName = CyvibexController.SystemLesson.WizardScene;
		        }

		        if (nodeType != null && nodeType.Value == ("user_info")) {
		            sysLesName = CyvibexController.SystemLesson.UserInfo;
		        }
		        
		        // The first task that names a scene registers it as "number/taskId"; later ones
		        // leave the entry unchanged.
		        if (sysLesName != CyvibexController.SystemLesson.None) {
		            if (!systemTaskDic.ContainsKey(sysLesName)) {
                        systemTaskDic.Add(sysLesName, (number + "/" + taskId));
                        systemScene2LessonsMap.Add(sysLesName, this);
                    }
		        }
			} // end: System lesson detection

			// Any failure while building the task is caught and a TaskError is stored in its
			// place, so tasks stays aligned with the JSON array.
			try {
			// Task Class by type
				if (task == null) {
					// The type name is converted to camel case and resolved to a class; an unknown
					// type throws into the catch below.
					string taskTypeStr = TextUtils.ToCamelCase(taskType);
			        Type typeObj = Task.GetTypeFromString(taskTypeStr, true);
					if (typeObj != null) {
						task = (Task)Activator.CreateInstance(typeObj);
					} else {
						throw new Exception("taskType = null , typeStr = " + taskTypeStr);
					}
				}
                task.lesson = this;
                task.syLesson = this;
                // For synthetic tasks, lesson points to the lesson they came from while syLesson
                // stays the container.
                if (node["original_lesson_id"] != null) { // synthetic tasks
                    task.lesson = GetLessonByNumber(node["original_lesson_id"].AsInt);
                }
                if (node["show_hand_helper"] != null && !node["show_hand_helper"].IsNull) {
                    task.isShowHandHelper = node["show_hand_helper"].AsBool;
                } else {
                    task.isShowHandHelper = false;
                }
                
                if (node["goto_task_id"] != null) {
                    task.gotoTaskId = node["goto_task_id"].AsInt;
                }

				if (node["group_task_id"] != null) {
					task.belongsToGroupId = node["group_task_id"].AsInt;
				}

				if (node["no_congrats"].IsBoolean) {
					task.noCongrats = node["no_congrats"];
				}

                task.taskId = taskId;
                task.type = taskType;
                if (!isSystem) {
                    // Only tasks of non-system lessons get a hash of their JSON text.
                    task.jsonHash = TextUtils.CreateHashMD5(node.ToString());
                }
                // setting visibility in lesson objects. We might have moved this down to the resepective objects.
                task.isVisible = needTaskVissualHack[i];
                // Visibility, cant-read hiding, optional flag and level string come from the
                // arrays built during the partial pass above.
                task.isHiddenByCantRead = needTaskVissualHackCantRead[i];
                task.isOptional = TasksOptional[i];
                task.taskLvls = TasksAtLevels[i];
				var taskDataObj = node["data"];
				string legacyView = taskDataObj.IsNull ? string.Empty : taskDataObj["view"].Value;
                task.isAnimatedStory = taskType == "animated_story" && string.IsNullOrEmpty(legacyView);
                if (task.isAnimatedStory || taskType == "video") {
					task.hidenBiblePanelIcon = true;
					task.notShowDonePanelIfDone = true;
					if (taskType == "video") {
						task.forceDisableBiblePanel = true;
					}
                }
                task.UpdateFromJson(node);
                task.UpdateAudioFromJson(node);
                task.UpdateEventsFromJson(node);
				task.points = somePropertiesOfTasks[i].points;
				JSONNode nodeAddPoints = node["additional_points"];
				if (nodeAddPoints != null) {
					task.additionalPoints = nodeAddPoints.AsInt;
				}
			  
				if (node["flow_immediate"] != null)
				{
					task.AutoForwardWhenDone = node["flow_immediate"].AsBool;
				}
			  
				if (node["share_background"] != null)
				{
					task.shareBackground = node["share_background"].AsBool;
				}
               
                if (node["version"] != null) {
                    task.version = new LessonVersion(node["version"].Value, " taskId = " + task.taskId);
                }

                task.flow = somePropertiesOfTasks[i].flow;
                task.isResultHidden = somePropertiesOfTasks[i].isResultHidden;

                // A task shows a thumbnail when it is worth points, or when it is a camera task in
                // the normal flow.
                task.isHasThumbnail = somePropertiesOfTasks[i].points > 0 || (somePropertiesOfTasks[i].isBibleTimeCam && task.flow == Task.Flow.Normal);

                try {
                if (taskDataObj != null && !taskDataObj.IsNull) {
                    task.backgroundImage = new Cyvibex.Models.TaskParts.BackgroundImage();
                    JSONNode bgImage = taskDataObj["background_image"];
                    if (bgImage != null && !bgImage.IsNull) {
                        string bgPath = bgImage["background"]["image"]["raster"].Value;
                        if (!String.IsNullOrEmpty(bgPath)) {
                            // Uses task.lesson's raster folder, which for synthetic tasks is the
                            // original lesson's folder. A task with share_background also sets the
                            // lesson's shared background.
                            task.backgroundImage.bgPath = task.lesson.rasterImagesPath + bgPath;
                            if (task.shareBackground) {
                                this.sharedBgImagePath = task.backgroundImage.bgPath;
                            }
                        }
                        if (!String.IsNullOrEmpty(bgImage["anchor"].Value)) {
                            task.backgroundImage.anchor = bgImage["anchor"].Value;
                        }
                        if (!String.IsNullOrEmpty(bgImage["fit"].Value)) {
                            task.backgroundImage.fit = bgImage["fit"].Value;
                        }
                    }
                    if (taskType == "choose_answers") {
                        string bgPath = taskDataObj["image"]["raster"].Value;
                        if (!String.IsNullOrEmpty(bgPath) && legacyView == "positioned_buttons") {
                            task.backgroundImage.bgPath = task.lesson.rasterImagesPath + bgPath;
                        }
                    }
                }
                } catch (Exception e) {
                    Debug.LogWarning("Exception while processing background image: " + e.Message + ".");
                } // end parsing bg img
                // The first task for a scene id is kept; later tasks with the same id hand their
                // dataset to it. These scene tasks must be TaskChooseAnswers, and a failing cast
                // ends in the TaskError branch.
                if (isMusicScene) {
                    TaskChooseAnswers task_ch_ans = (TaskChooseAnswers)task;
                    if (!musicHt.Contains(musicSceneId)) {
                        musicHt.Add(musicSceneId, task_ch_ans);
                    } else {
                        ((TaskChooseAnswers)musicHt[musicSceneId]).MusicSceneDataset = task_ch_ans.MusicSceneDataset;
                    }
                } else if (isSpheresScene) {
                    TaskChooseAnswers task_ch_ans = (TaskChooseAnswers)task;
                    if (!spheresChooseAnswerHt.Contains(spheresSceneId)) {
                        spheresChooseAnswerHt.Add(spheresSceneId, task_ch_ans);
                    } else {
                        ((TaskChooseAnswers)spheresChooseAnswerHt[spheresSceneId]).MusicSceneDataset = task_ch_ans.MusicSceneDataset;
                    }
                } else if (isAtmospheresScene) {
                    TaskChooseAnswers task_ch_ans = (TaskChooseAnswers)task;
                    if (!atmospheresHt.Contains(atmospheresSceneId)) {
                        atmospheresHt.Add(atmospheresSceneId, task_ch_ans);
                    } else {
                        ((TaskChooseAnswers)atmospheresHt[atmospheresSceneId]).MusicSceneDataset = task_ch_ans.MusicSceneDataset;
                    }
                }

			} catch(Exception e) {
				// The placeholder keeps the id and the error text so the task can be shown as a
				// broken entry.
				task = new TaskError();
				task.lesson = this;
				task.syLesson = this;
				task.type = "error";
				task.taskId = taskId;
				((TaskError)task).title = "Lesson.UpdateFromJson(): Task “" + TextUtils.ToCamelCase(taskType) + "” cannot be displayed";
				((TaskError)task).description = "Unknown error while creating this task: “" + e.Message + "”. Stack trace:\n\n" + e.StackTrace;
		        Debug.LogWarning("Exception while parsing task JSON: “" + e.Message + "”.\nJSON:\n"+ node.ToString() + "\n\nStack trace:\n" + e.StackTrace);
		        Debug.LogError(e);
			}
            
            tasks[i] = task;
        }
	}

	/// <summary>
	/// Keys for the cached timestamps use number and language, so both must be set before this
	/// runs.
	/// </summary>
	private void InitAssetsMetaIfNeeded()
	{
		if (this.assetsMeta == null || this.assetsMeta.Length < (int)AssetType.assetsAmount) {
			assetsMeta = new AssetsMeta[(int)AssetType.assetsAmount];
			for (int i = 0; i < (int)AssetType.assetsAmount; i++) {
				assetsMeta[i].cachedTs = ReadCachedTimestamp((AssetType)i);
				assetsMeta[i].lastModTs = 0;
				assetsMeta[i].needsUpdate = false;
				assetsMeta[i].size = 0;
			}
		}
	}

    /// <summary>
    /// Example: lesson 12 in "en" gives "lesson_12all_ts_imagesZip" for images and
    /// "lesson_12en_ts_audiosLocalizedZip" for localized audio.
    /// </summary>
    private string HashForAssetType(AssetType type)
    {
		return "lesson_" + number + (isAssetLocalized(type) ? language : "all") + "_ts_" + type;
    }

    /// <summary>
    /// To build the localized keys the lesson's language is swapped through every available
    /// language and then restored.
    /// </summary>
    public static void ClearAllCachedTimestamps()
    {
		foreach (Lesson lesson in Lesson.lessons)
		{
	        for (int i = 0; i < (int)AssetType.allAssets; i++) {
	        	AssetType type = (AssetType)i;
				if (isAssetLocalized(type)) {
					string origLang = lesson.language;
					foreach (string lang in Cyvibex.L10n.Localization.GetAvailableLangShortCodes()) {
						lesson.language = lang;
	                    PlayerPrefs.DeleteKey(lesson.HashForAssetType(type));
					}
					lesson.language = origLang;
				} else {
					PlayerPrefs.DeleteKey(lesson.HashForAssetType(type));
				}
			}
		}
    }

    /// <summary>
    /// A missing or unparsable value gives 0, which makes any remote timestamp look newer.
    /// </summary>
    private ulong ReadCachedTimestamp(AssetType type)
    {
		var hashStr = HashForAssetType(type);
		var value = PlayerPrefs.GetString(hashStr);
        ulong tmp;
        ulong.TryParse(value, out tmp);
        return tmp;
    }

    private void StoreCachedTimestamp(AssetType type, ulong ts)
    {
		var hashStr = HashForAssetType(type);
        PlayerPrefs.SetString(hashStr, ts.ToString());
    }

    /// <summary>
    /// Marks an asset as current by copying its remote timestamp into memory and into PlayerPrefs.
    /// </summary>
    public void StoreCachedTimestampAsRemote(AssetType type)
    {
		ulong ts = assetsMeta[(int)type].remoteTs;
		assetsMeta[(int)type].cachedTs = ts;
		this.StoreCachedTimestamp(type, ts);
	}

	public void AssetTypeFullyDownloaded(AssetType type)
	{
		StoreCachedTimestampAsRemote(type);
	}

	public bool AssetTypeIsPrimary(AssetType type)
	{
		return (type == AssetType.imagesZip || type == AssetType.audiosLocalizedZip);
	}

	/// <summary>
	/// assetsAmount, the same value as allAssets, sets every kind. With shouldSetSibling an image
	/// kind sets both image zips and an audio kind all three audio zips. Other kinds with that flag
	/// change nothing. A missing or short meta array makes the call do nothing.
	/// </summary>
	public void AssetTypeSetNeedsUpdate(AssetType type, bool value, bool shouldSetSibling = false)
	{
		if (assetsMeta == null || assetsMeta.Length < (int)AssetType.allAssets)
			return;
		if (type == AssetType.assetsAmount) {
			for (int i = 0; i < (int)AssetType.allAssets; i++) {
				assetsMeta[i].needsUpdate = value;
			}
		} else {
			if (shouldSetSibling) {
				if (type == AssetType.imagesZip || type == AssetType.imagesLocalizedZip) {
					assetsMeta[(int)AssetType.imagesZip].needsUpdate = value;
					assetsMeta[(int)AssetType.imagesLocalizedZip].needsUpdate = value;
				}
				if (type == AssetType.audiosZip || type == AssetType.audiosLocalizedZip || type == AssetType.spineAudiosZip || type == AssetType.spineAudiosZip) {
					assetsMeta[(int)AssetType.audiosZip].needsUpdate = value;
					assetsMeta[(int)AssetType.audiosLocalizedZip].needsUpdate = value;
					assetsMeta[(int)AssetType.spineAudiosZip].needsUpdate = value;
					assetsMeta[(int)AssetType.spineAudiosZip].needsUpdate = value;
				}
			} else {
				assetsMeta[(int)type].needsUpdate = value;
			}
		}
	}

	/// <summary>
	/// Gives a lesson with only number, language and asset meta, whose cached timestamps are read
	/// from PlayerPrefs.
	/// </summary>
	public static Lesson CreateStubLesson(int number, string language)
	{
		Lesson l = new Lesson();
		l.number = number;
		l.language = language;
        l.InitAssetsMetaIfNeeded();
		return l;
	}

    /// <summary>
    /// Searches every top-level key containing "lessons", such as flavor or version arrays, and
    /// returns the first entry with that number. The default icon path is used.
    /// </summary>
    public static Lesson ParseSpecificLessonFromJson(string language, JSONNode obj, int lessonNo)
    {
        foreach (var entry in obj as JSONObject) {
            if (entry.Key.Contains("lessons")) {
                JSONNode lessonsArray = entry.Value;
                if (lessonsArray != null && lessonsArray.IsArray) {
                    JSONArray lssnArray = lessonsArray.AsArray;
                    int i,iMax = lssnArray.Count;
                    for (i = 0; i < iMax; ++i) {
                        JSONNode lessonObj = lssnArray[i];
                        if (lessonObj["number"] != null && lessonObj["number"].IsNumber && lessonObj["number"].AsInt == lessonNo) {
		                    return CreateALessonFromJson(language, lessonObj);
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Also sets Alphabet.remoteTs, iconsZipTs, tagsProp and tagsToIgnore. Returns null when the
    /// JSON has no lessons array, even if other arrays exist.
    /// </summary>
    private static Lesson[] CreateLessonsFromJson(JSONNode obj)
    {
        ulong.TryParse(obj["image_alphabet_ts"].Value, out Alphabet.remoteTs);
        ulong.TryParse(obj["icons"]["zip_ts"].Value, out iconsZipTs);
		string iconRasterPath128 = obj["icons"]["paths"]["raster"]["128"].Value;
		tagsProp = CreateTagsProperties(obj, out tagsToIgnore);

        JSONNode lessonsObj = obj["lessons"];
        if (lessonsObj != null && lessonsObj.IsArray)
        {
	        List<JSONNode> lessonNodes = new List<JSONNode>();
	        bool lessonNodesChanged = false;
			// A flavor-specific array, when present, replaces the main list and the versioned
			// extras entirely.
			if (AppConfig.flavor != AppConfig.Flavor.Default) {
				string flavl_jsn_name = string.Empty;
				if (AppConfig.flavor == AppConfig.Flavor.ElriRa) {
					flavl_jsn_name = "g4k";
				} else if (AppConfig.flavor == AppConfig.Flavor.AltaTo) {
					flavl_jsn_name = "mts";
				}
		        JSONNode lessonsObjFlavor = obj["lessons_v" + flavl_jsn_name];
		        if (lessonsObjFlavor != null && lessonsObjFlavor.IsArray)
		        {
		        	for (int i = 0; i < lessonsObjFlavor.Count; i++) {
						lessonNodes.Add(lessonsObjFlavor[i]);
					}
					lessonNodesChanged = true;
	        	}
			}
			// The main list drops lessons with an ignored tag, then adds the lessons_v6.1 entries
			// and, in developer mode, the lessons_v6.2 entries.
			if (!lessonNodesChanged) {
				JSONArray LessonsArray = lessonsObj.AsArray;
		        for (int i = 0; i < LessonsArray.Count; i++) {
					JSONNode l = LessonsArray[i];
					JSONNode tags = l["tags"];
					bool ignoreLesson = false;
					if (tags != null && tags.IsArray) {
						for (int j = 0; j < tags.AsArray.Count; j++) {
							if (tagsToIgnore.Contains(tags.AsArray[j].Value)) {
								ignoreLesson = true;
								break;
							}
						}
					}
					if (!ignoreLesson) {
						lessonNodes.Add(l);
					} else {
						Dbg.LogDebug("ignoring lesson #" + (string)l["number"], Color.red);
					}
				}
				JSONNode lessonsObj_v6_1 = obj["lessons_v6.1"];
		        if (lessonsObj_v6_1 != null && lessonsObj_v6_1.IsArray)
		        {
		        	for (int i = 0; i < lessonsObj_v6_1.Count; i++) {
						lessonNodes.Add(lessonsObj_v6_1[i]);
					}
	        	}
				if (Settings.DeveloperMode) {
					JSONNode lessonsObj_v6_2 = obj["lessons_v6.2"];
					if (lessonsObj_v6_2 != null && lessonsObj_v6_2.IsArray) {
			        	for (int i = 0; i < lessonsObj_v6_2.Count; i++) {
							lessonNodes.Add(lessonsObj_v6_2[i]);
						}
		        	}
				}
			}
			// System lessons are always appended from the array named for the app flavor.
			string sysJsonVersion = "6.3";
			if (AppConfig.flavor == AppConfig.Flavor.ElriRa) {
				sysJsonVersion = "sys_g4k";
			} else if (AppConfig.flavor == AppConfig.Flavor.AltaTo) {
				sysJsonVersion = "sys_mts";
			}
			JSONNode lessonsObj_v63 = obj["lessons_v" + sysJsonVersion];
	        if (lessonsObj_v63 != null && lessonsObj_v63.IsArray) {
	        	for (int i = 0; i < lessonsObj_v63.Count; i++) {
					lessonNodes.Add(lessonsObj_v63[i]);
				}
        	}

            List<Lesson> lessons = new List<Lesson>();

	        for (int i=0; i <lessonNodes.Count; i++)
	        {
	        	var lesson = lessonNodes[i];
		        Lesson l = CreateALessonFromJson(Settings.Language, lesson, iconRasterPath128);
		        if (l != null) {
		        	// Keeps a lesson unless it is a system lesson whose min_app_version doesn't
		        	// suit this app.
		        	if (l.minAppVersion == null || !l.isSystem || l.AppVersionSuitable) { // we don't want unsuitable system lessons
			        	lessons.Add(l);
			        }
		        }
	        }
	        return lessons.ToArray();
        }

		return null;
    }

	/// <summary>
	/// Tags with max_api_version "6.0" go into the ignore table by name instead of the list. A
	/// synthetic tag is appended last; it reuses the variable, but since TagProp is a struct the
	/// tags already added are unaffected. Without a tags array it returns null. A zero tiling
	/// becomes 5.
	/// </summary>
	public static TagProp[] CreateTagsProperties(JSONNode obj, out Hashtable tagsToIgn)
	{
        JSONNode tagsObj = obj["tags"];
        TagProp[] tagsPropLoc = null;
        tagsToIgn = new Hashtable();
        if (tagsObj != null && tagsObj.IsArray) {
        	List<TagProp> tagsList = new List<TagProp>();
	        TagProp tagProp = new TagProp();
	        for (int i = 0; i < tagsObj.AsArray.Count; i++) {
	        	JSONNode tgl = tagsObj.AsArray[i];
				tagProp = new TagProp();
				tagProp.name = tgl["name"];
				tagProp.titleKey = tgl["title_key"];
				tagProp.subtitleKey = tgl["subtitle_key"];
				tagProp.title = tgl["title"];
				tagProp.subtitle = tgl["subtitle"];
				tagProp.bgColorHex = tgl["bg_color"];
				tagProp.bgMusicPath = tgl["bg_audio_url"];
				if (!string.IsNullOrEmpty(tagProp.bgMusicPath)) {
					// The ".:ext" placeholder becomes the platform's audio extension.
					tagProp.bgMusicPath = tagProp.bgMusicPath.Replace(".:ext", "." + CommonUtils.GetAudioFormatExtension());
				}
				tagProp.bgTexUrl = tgl["bg_tex_url"];
				if (!string.IsNullOrEmpty(tagProp.bgTexUrl)) {
					tagProp.bgTexUrl = tagProp.bgTexUrl.Replace(":res", "original");
				}
				if (tgl["bg_tiling"] != null && tgl["bg_tiling"].IsNumber) {
					tagProp.bgTexTiling = tgl["bg_tiling"].AsFloat;
				}
				if (tagProp.bgTexTiling == 0) {
					tagProp.bgTexTiling = 5f;
				}
				JSONNode l_ids = tgl["lesson_ids"];
				if (!l_ids.IsNull && l_ids.IsArray) {
					tagProp.lessonIds = new int[l_ids.AsArray.Count];
					for (int j = 0; j < l_ids.AsArray.Count; j++) {
						tagProp.lessonIds[j] = l_ids.AsArray[j].AsInt;
					}
				}
				tagProp.maxApiVersion = tgl["max_api_version"];
				if (tagProp.maxApiVersion == "6.0") {
                    if (tagsToIgn != null) {
                        Dbg.LogDebug("Ignoring tag " + tagProp.name, Color.green);
                        tagsToIgn.Add(tagProp.name, tagProp.maxApiVersion);
					}
				} else {
					tagsList.Add(tagProp);
				}
			}
			tagProp.name = "synthetic";
			tagProp.isSynthetic = true;
			tagProp.titleKey = "synthetic_tag_title";
			tagProp.subtitleKey = "synthetic_tag_subtitle";
			tagProp.bgColorHex = "#44001133";
			tagProp.lessonIds = null;
			tagsList.Add(tagProp);
			tagsPropLoc = tagsList.ToArray();
	    }
	    return tagsPropLoc;
	}

	/// <summary>
	/// Returns null when number or url is missing. The icon timestamp falls back to the lesson's
	/// JSON timestamp when the icon has none.
	/// </summary>
	private static Lesson CreateALessonFromJson(string language, JSONNode lessonObj, string iconRasterPath128 = "/lessons/icons/level1/raster/128/")
	{
		Lesson l = new Lesson();
        JSONNode lNumber = lessonObj["number"];
        JSONNode lUrl = lessonObj["url"];
        if (lNumber == null || lUrl == null)
            return null;
        
        l.number = lNumber.AsInt;
        l.index = -1;
        l.language = language;
        l.level = Settings.Level;
		l.title = lessonObj["title"].Value;
        l.iconTitle = l.title;
        l.jsonPath = Storage.GetConditionedPath(lUrl.Value);
        l.InitAssetsMetaIfNeeded();
		ulong.TryParse(lessonObj["ts"].Value, out l.assetsMeta[(int)AssetType.jsonFile].remoteTs);

		JSONNode pub = lessonObj["published"];
		if (pub != null && pub.IsBoolean) {
			l.published = pub.AsBool;
		}

		l.btCourse = lessonObj["bt_course"].Value;
		l.btLesson = lessonObj["bt_lesson"].Value;

		JSONNode biblRefs = lessonObj["bible_refs"];
		if (biblRefs != null && biblRefs.IsArray) {
			l.bibleRefs = new string[biblRefs.AsArray.Count];
			for (int i = 0; i < biblRefs.AsArray.Count; i++) {
				l.bibleRefs[i] = (string)biblRefs.AsArray[i];
			}
		}

		l.isNewBadge = lessonObj["new_badge"].AsBool;

		JSONNode iconNode = lessonObj["icon"]["ts"];
		ulong iTs = l.assetsMeta[(int)AssetType.jsonFile].remoteTs;
		if (iconNode != null && iconNode.IsNumber) {
			ulong.TryParse(iconNode.Value, out iTs);
		}
		l.assetsMeta[(int)AssetType.iconFile].remoteTs = iTs;
		l.iconPath = iconRasterPath128 + lessonObj["icon"]["raster"].Value;

		l.version = new LessonVersion();
		string verString = lessonObj["version"].Value;
		if (!string.IsNullOrEmpty(verString)) {
			l.version.UpdateFromVersionString(verString, "");
		}
		if (lessonObj["updated_lesson_id"].IsNumber) {
			l.updatedLessonId = lessonObj["updated_lesson_id"].AsInt;
		}
		var grpLsObj = lessonObj["grouped_lessons"];
		if (grpLsObj != null && grpLsObj.IsArray) {
			l.groupedLessons = new int[grpLsObj.AsArray.Count];
			for (int i = 0; i < grpLsObj.AsArray.Count; i++) {
				l.groupedLessons[i] = grpLsObj.AsArray[i].AsInt;
			}
		}

		var tags = lessonObj["tags"];
		l.levelTags = new Hashtable();
		if (tags != null && tags.IsArray) {
			for (int i = 0; i < tags.AsArray.Count; i++) {
				string stag = tags.AsArray[i].Value;
				// Only level- tags are kept for visibility, and a "system" tag marks the lesson as
				// a system lesson.
				if (stag.StartsWith("level-", StringComparison.Ordinal)) {
					l.levelTags.Add(stag, "true");
				}
				if (stag.Equals("system")) {
					l.isSystem = true;
				}
			}
		}
		string minAppVersionStr = lessonObj["min_app_version"].Value;
		if (!String.IsNullOrEmpty(minAppVersionStr)) {
			l.minAppVersion = minAppVersionStr;
		}
		if (lessonObj["bible_verses_count"].IsNumber) {
			l.biblVersesCount = lessonObj["bible_verses_count"].AsInt;
		}
		if (lessonObj["download_priority"].IsNumber) {
			l.downloadPriority = lessonObj["download_priority"].AsInt;
		}
		l.downloadMethod = DownloadMethod.zips;
		string downloadMethodStr = lessonObj["download_method"].Value;
		if (!String.IsNullOrEmpty(downloadMethodStr)) {
			// Enum.Parse is case-sensitive here, so any spelling not matching a member name falls
			// back to zips.
			try {
				l.downloadMethod = (DownloadMethod)Enum.Parse(typeof(DownloadMethod), downloadMethodStr);
			} catch (ArgumentException) {
				l.downloadMethod = DownloadMethod.zips;
			}
		}
		return l;
	}

    /// <summary>
    /// Success needs a lessons array, an additional_data object and a 128 raster icon path string
    /// longer than 10 characters.
    /// </summary>
    public static bool VerifyLessonsJson(string json, out JSONNode obj)
    {
        bool parseSuccess = ParseJsonString (json, out obj);
        if (parseSuccess && obj != null) {
            parseSuccess = false;
            JSONNode additData = obj ["additional_data"];
            JSONNode lesArray = obj ["lessons"];
            if (lesArray != null && lesArray.IsArray) {
                JSONNode pathsRaster = obj["icons"]["paths"]["raster"]["128"];
                if (pathsRaster != null && pathsRaster.IsString) {
                    parseSuccess = pathsRaster.Value.Length > 10 && additData != null && additData.IsObject;
                }
            }
        }
        return parseSuccess;
    }

    public static bool ParseJsonString(string json, out JSONNode obj)
    {
        bool parseSuccess = false;
        obj = null;
        if (!string.IsNullOrEmpty(json)) {
            try {
                obj = JSONNode.Parse(json);
            } catch (Exception e) {
                Debug.LogWarning("Error while parsing lessons JSON: “" + e.Message + "”.");
            }
            parseSuccess = obj != null;
        }
        return parseSuccess;
    }

	/// <summary>
	/// On failure with no lessons loaded it shows a network error. If the loaded lessons belong to
	/// another language it clears them; otherwise it keeps them. On success, published lessons
	/// visible at some level get indices first, then unpublished visible and system lessons, then
	/// synthetic ones. System lessons fail IsVisibleAtLeastAtSomeLevel, so they land in the second
	/// pass whether published or not.
	/// </summary>
	public static bool InitializeLessonsFromJson(JSONNode obj) {
        lessons_ = CreateLessonsFromJson(obj);
        if (lessons_ == null) {
            Debug.LogWarning("CreateLessonsFromJson failed! JSON = " + (obj != null ? obj.ToString() : "null"));
            CyvibexController.mainScript.HideLoadingIndicator();
            if (Lesson.Count < 1) { // failed in the first place, no fallback on stored local lesson data
                DownloadScript.DownloadFailedCheckNetworkMessage("Failed creating lessons", false);
            } else if (!Lesson.lessons[0].language.Equals(Settings.Language)) { // fallback - re-init previous lesson data
                Lesson.Clear();
            } // else do nothing and keep what was initialized before
            return false; // failed
        }
        if (Lesson.lessons != null) {
            Lesson.Clear();
        }
        Lesson.firstLessonIndex = 0;
        int firstLessonNo = Features.outOfOrderLessons != null && Features.outOfOrderLessons.Length > 0 ? Features.outOfOrderLessons[0] : 0;

        // Load lesson sizes from cached file and fill the dict, else calcualte sizes of downloaded lessons
        bool sizeDictLoaded = Lesson.LoadLessonsSizesDict();
        // When no size file exists, sizes of downloaded lessons are measured here and saved after
        // the loop.
        if (!sizeDictLoaded) {
            Debug.Log ("!!! Lesson sizes file doesn't exist! Need to calculate lesson sizes");
        }
        int j_regular = 0;
        int j = 0;
        for (int i = 0; i < lessons_.Length; i++) {
            Lesson l = lessons_[i];
            if (l.published && l.IsVisibleAtLeastAtSomeLevel) {
                AddLesson(l);
                if (l.number == firstLessonNo) {
                    Lesson.firstLessonIndex = j_regular;
                }
                if (l.WasDownloaded) {
                    j++;
                    if (!sizeDictLoaded) {
                        GetLessonSizeFromDict(l.number); // will calculate size and fill dict
                    }
                }
                l.index = j_regular++;
            }
        }
        
		Debug.Log ("Downloaded lessons count: " + j + " total size=" + (GetAllLessonsSizeFromDict(false) / 1048576f).ToString("f2") + " MB");

        if (!sizeDictLoaded) { // Save new sizes dict after calculating it
            Lesson.SaveLessonsSizesDict();
        }

        for (int i = 0; i < lessons_.Length; i++) {
            Lesson l = lessons_[i];
            if ((!l.published && l.IsVisibleAtLeastAtSomeLevel) || l.isSystem) {
                AddLesson(l);
                l.index = j_regular++;
            }
        }
        List<Lesson> syntLess = GenerateSyntheticLessons(lessons_);
        foreach (Lesson syn_les in syntLess) {
            AddLesson(syn_les);
            syn_les.index = j_regular++;
        }
        // The synthetic tag gets the numbers of the generated lessons so they appear as their own
        // group.
        if (tagsProp != null && syntLess.Count > 0) {
            for (int i = 0; i < tagsProp.Length; i++) {
                if (tagsProp[i].isSynthetic) {
                    tagsProp[i].lessonIds = new int[syntLess.Count];
                    for (int j1 = 0; j1 < tagsProp[i].lessonIds.Length; j1++) {
                        tagsProp[i].lessonIds[j1] = syntLess[j1].number;
                    }
                    break;
                }
            }
        }
        InitPreviouslyPublishedList();
        InitAssetsDownloadedForLessonList();
        // Only published system lessons are tracked for scene loading.
        systemLessonsMap.Clear();
        for (int i = 0; i < lessons_.Length; i++) {
            if (lessons_[i].isSystem && lessons_[i].published) {
                systemLessonsMap.Add(lessons_[i].number, lessons_[i]);
            }
        }
        LoadSystemLessonsFromJson(false); // We do not download/update them right now (shaky UI when lessons are being updated), but we want to know their assets availability (IsDownloaded)
        return true; // success
    }
	
	/// <summary>
	/// With lessons loaded and no forced refresh nothing is parsed. A supplied jsonObj skips
	/// parsing of the json text.
	/// </summary>
	public static bool InitializeLessonsFromJson(string json, bool forceLessonRefresh = true, JSONNode jsonObj = null)
    {
        if (Lesson.Count > 0 && !forceLessonRefresh) {
            return true;
        }
        
        bool parseSuccess = false;

        if (jsonObj == null) {
            parseSuccess = ParseJsonString(json, out jsonObj);
        } else {
            parseSuccess = true;
        }
        
        if (parseSuccess) {
            parseSuccess = InitializeLessonsFromJson(jsonObj);
        }
        return parseSuccess;
	}

	/// <summary>
	/// Runs only when synthetic lessons are shown. Each real, visible, non-system lesson with JSON
	/// has its tasks grouped by "type-view". Each group becomes a lesson numbered from 1000 in
	/// dictionary order. Example: key "video-" gives the title "All video- tasks".
	/// </summary>
	private static List<Lesson> GenerateSyntheticLessons(Lesson[] lessons) {
		var syntLessons = new List<Lesson>();
		if (Settings.ShowSyntheticLessons) {
		    Dictionary<string, List<JSONNode>> dict = new Dictionary<string, List<JSONNode>>();
		    Dictionary<string, int> dictNumbers = new Dictionary<string, int>();
		    Dictionary<string, string> dictImages = new Dictionary<string, string>();
	        int i, limit = lessons.Length;
	        for (i = 0; i < limit; i++) {
	            Lesson lesson = lessons[i];
	            string json = lesson.jsonString;
	            if (!string.IsNullOrEmpty(lesson.jsonPath) && Storage.FileExists(lesson.jsonPath) && string.IsNullOrEmpty(json)) {
	                json = Storage.ReadString(lesson.jsonPath);
	            }
	            if (!string.IsNullOrEmpty(json)) {
		            JSONNode jsonObj = null;
				    try
				    {
				        jsonObj = JSONNode.Parse(json);
				    }
				    catch (Exception e)
				    {
				        Debug.LogWarning("Error while parsing lesson JSON: “" + e.Message + "”.");
				    }

				    // UpdateFromJson here also fills the real lesson's header fields and paths,
				    // which the copies below rely on.
				    if (jsonObj != null && lesson.UpdateFromJson(json, TaskParsing.NoTaskParsing) && lesson.IsVisibleAlways && !lesson.isSystem && !lesson.isSynthetic) {
				        JSONNode tasks = jsonObj["tasks"];
				        if (tasks != null && tasks.IsArray) {
				            int k, kLimit = tasks.AsArray.Count;
				            for (k = 0; k < kLimit; k++) {
				                JSONNode task = tasks.AsArray[k];
				                string type = task["type"].Value;
			                    string additDataTaskType = task["additional_data"]["task_type"].Value;
			                    if (!string.IsNullOrEmpty(additDataTaskType) && Task.GetTypeFromString(additDataTaskType, false) != null) {
			                        type = additDataTaskType;
			                    }
				                string key = type + "-" + task["data"]["view"].Value;
				                // original_lesson_id is written into the task node so task parsing
				                // can link back to the source lesson.
				                task.Add("original_lesson_id", new JSONNumber(lesson.number));
				                if (!string.IsNullOrEmpty(key)) {
				                    if (!dict.ContainsKey(key)) {
				                        List<JSONNode> syntTask = new List<JSONNode>();
				                        dict[key] = syntTask;
				                    }
				                    // The last lesson containing a group supplies version,
				                    // language, paths and verses for the synthetic lesson.
				                    dictNumbers[key] = i;
				                    
				                    // The first task with a thumbnail sets the group's icon;
				                    // without one a bundled thumbnail for the type and view is
				                    // used.
				                    if (!dictImages.ContainsKey(key)) {
				                        JSONNode taskData = task["data"];
				                        if (taskData != null && !taskData.IsNull) {
				                            string bgPath = taskData["thumbnail"]["raster"].Value;
				                            if (!String.IsNullOrEmpty(bgPath)) {
					                            dictImages[key] = lesson.rasterImagesPath + bgPath;
					                        }
					                    }
				                    }
				                    dict[key].Add (task);
				                }
				            }
				        }
				    }
				}
	        }
	        
	        int lesNo = 1000;
	        foreach (KeyValuePair<string, List<JSONNode>> entry in dict) {
	            string key = entry.Key;
	            Lesson lessonContainingSomeTasksOfGroup = lessons[dictNumbers[key]];
	            Lesson lesson = new Lesson();
	            
	            lesson.minAppVersion = lessonContainingSomeTasksOfGroup.minAppVersion;
	            lesson.version = lessonContainingSomeTasksOfGroup.version;
	            lesson.language = lessonContainingSomeTasksOfGroup.language;
	            lesson.level = lessonContainingSomeTasksOfGroup.level;

	            int dashIdx = key.IndexOf('-');
	            string tskType = dashIdx > -1 ? key.Substring(0, dashIdx) : key;
	            string tskLayoutType = dashIdx > -1 ? key.Substring(dashIdx+1) : string.Empty;
	            lesson.iconPath = dictImages.ContainsKey(key) ? dictImages[key] : 
                    Storage.GetThumbnailResourcePath(Task.ThumbnailAliasFromType(tskType, tskLayoutType), false, false);
	            lesson.imagePath = lessonContainingSomeTasksOfGroup.imagePath;
                lesson.sharedBgImagePath = lessonContainingSomeTasksOfGroup.sharedBgImagePath;
	            lesson.audiosPath = lessonContainingSomeTasksOfGroup.audiosPath;
	            lesson.bibleTexts = lessonContainingSomeTasksOfGroup.bibleTexts;
	            lesson.keyVerses = lessonContainingSomeTasksOfGroup.keyVerses;

	            JSONObject lessonJsonObject = new JSONObject();
	            JSONArray tasksArray = new JSONArray();
	            lessonJsonObject.Add("tasks", tasksArray);
	            
	            foreach (JSONNode task in entry.Value) {
	                tasksArray.Add(task);
	            }
	            lesson.published = true;
	            lesson.updatedLessonId = -1;
	            lesson.number = lesNo++;
	            lesson.title = "All " + key + " tasks";
	            lesson.rasterImagesPath = null;
	            lesson.vectorImagesPath = null;
	            lesson.audiosPath = null;
	            lesson.jsonPath = null;
	            lesson.jsonString = lessonJsonObject.ToString();
	            lesson.isPart = false;
	            lesson.voiceoverAudioPath = null;
	            lesson.isOptionalTasks = false;
	            lesson.isSynthetic = true;
	            syntLessons.Add(lesson);
	        }
		}
        return syntLessons;
    }

	/// <summary>
	/// Does nothing when no task script is set.
	/// </summary>
	public void StopCurrentTask() {
		TaskScript currentTask = this.CurrentTaskScript;
		if (currentTask != null)
			currentTask.StopTask();
	}
    
    /// <summary>
    /// Returns null for an index out of range or when tasks were never fully parsed.
    /// </summary>
    public Task GetTaskByIndex(int idx)
    {
    	if (this.tasks == null) {
    		Dbg.LogWarning("tasks == null  lessons.number = " + this.number);
    	}
		return (idx > -1 && idx < TaskCount && this.tasks != null ? tasks[idx] : null);
    }

	public int GetTaskIdxByTaskId(int taskId)
	{
    	int idx = -1;
    	if (this.tasks == null) {
    		Dbg.LogWarning("tasks == null  lessons.number = " + this.number);
    	} else {
			for(int i = 0; i < TaskCount; i++){
				var task = tasks[i];
				if (task.taskId == taskId) {
					idx = i;
					break;
				}
			}
		}
		return idx;
	}

	/// <summary>
	/// Returns null when no task has that id or tasks are not parsed.
	/// </summary>
	public Task GetTaskById(int id) {
		Task retval = null;
		for(int i = 0; i < TaskCount; i++){
			var task = tasks[i];
			if (task.taskId == id) {
				retval = task;
				break;
			}
		}
		return retval;
	}
    
    /// <summary>
    /// Only tasks that keep a result are checked, and a status of VIEWED or higher counts.
    /// </summary>
    public bool isThereViewedTask()
    {
    	int count = TaskCount;
    	for (int i = 0; i < count; i++) {
    		Task task = GetTaskByIndex(i);
    		if (task != null && task.HasResult) {
    			TaskResult taskResult = LessonResult.GetTaskResult(task);
    			if (taskResult != null && taskResult.status >= TaskResult.Status.VIEWED)
    				return true;
    		}
    	}
        return false;
    }

    public int GetCurrentTaskIndex()
    {
        return currentTaskIdx;
    }

	/// <summary>
	/// Not found gives -100, unlike GetIndexByTaskNum which gives -1, so callers must test the
	/// right value. Both need tasks to be parsed.
	/// </summary>
	public int GetIndexByTask(Task t)
	{
		for (int i = 0; i < tasks.Length; i++)
		{
			if (t.taskId==tasks[i].taskId)
				return i;
		}
		
		return -100;
		
	}
	
	
	public int GetIndexByTaskNum(int taskNum)
	{
		for (int i = 0; i < tasks.Length; i++)
		{
			if (taskNum == tasks[i].taskId)
				return i;
		}
		
		return -1;
	}
	

    /// <summary>
    /// The current index is not bounds-checked by these methods, so callers keep it within
    /// TaskCount.
    /// </summary>
    public void ResetCurrentTask()
    {
        currentTaskIdx = -1;
    }

    public void SetNextTaskAsCurrent()
    {
        currentTaskIdx++;
    }

    public void SetPrevTaskAsCurrent()
    {
        currentTaskIdx--;
    }

	public void SetTaskByInxAsCurrent(int inxTask)
	{
		currentTaskIdx = inxTask;
	}
    
    public bool IsCurrentTaskFirst()
    {
        return (currentTaskIdx == 0);
    }

    public bool IsCurrentTaskLast()
    {
        // Needs tasks to be parsed.
        return (currentTaskIdx == (tasks.Length-1));
    }

    public enum InfoStyle
    {
        Default,
        Dark,
        Light
    }
    public InfoStyle textStyle;
    public InfoStyle starStyle;
    public string backgroundMusicName = string.Empty;

	/// <summary>
	/// Per-task data from partial parsing, used to filter and list tasks without building Task
	/// objects.
	/// </summary>
	public struct SomeTaskProperties
	{
		public int taskId;
		public bool isVisible;
		public bool hiddenByCantRead;
		public int points;
		public bool isBibleTimeCam;
		public int belongsToGroupId;
		public bool isResultHidden;
		/// <summary>
		/// Levels as semicolon-terminated numbers, such as "0;1;2;".
		/// </summary>
		public string taskLevels;
		public bool taskIsOptional;
		public Task.Flow flow;
		public string type;
		public string subtitle;
		public string title;
	}

	
	public SomeTaskProperties[] SomePropertiesOfTasks {
		get { return this.somePropertiesOfTasks; }
	}

	/// <summary>
	/// NoTaskParsing reads the lesson header only. PartialTaskParsing adds SomeTaskProperties.
	/// FullTaskParsing also reads Bible verses and builds the Task objects.
	/// </summary>
	public enum TaskParsing
	{
		NoTaskParsing,
		PartialTaskParsing,
		FullTaskParsing
	}

	public delegate void StringCallback(string str);

	/// <summary>
	/// A value type, so copies don't share changes. GetSortedTagsProp writes lessonIdxs through the
	/// array index so the change stays in tagsProp.
	/// </summary>
	public struct TagProp {
		public string name;
		public string titleKey;
		public string subtitleKey;
		public string title;
		public string subtitle;
		public string bgColorHex;
		public string bgTexUrl;
		public float bgTexTiling;
		public int[] lessonIds;
		/// <summary>
		/// List positions matching lessonIds, filled by GetSortedTagsProp.
		/// </summary>
		public int[] lessonIdxs;
		public bool isSynthetic;
		public string maxApiVersion;
		public string bgMusicPath;
	}
}
