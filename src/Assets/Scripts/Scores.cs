/*
 * Keeps each language's totals and each lesson's results per level of difficulty in memory, and
 * writes them as one JSON file per language under a folder named by the current user's identifier.
 * InitTotalScores fills langScoresList from those files and picks currLangScores by
 * Settings.Language; the static entry points call it first when currLangScores is null. A lesson's
 * levels are stored as one string, written by LevelsToString and read back by
 * ParseLevelsScoresString. Setting a total or a lesson's scores string writes the file at once,
 * while SaveScoresAndIsDoneByLevel changes memory only.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SimpleJSON;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Utils;

/// <summary>
/// The player's scores: stars (score) and diamonds (additional score) of each language, the stars of the rewards,
/// and the scores of each lesson on each level of difficulty. Saved to local storage, one file a language.
/// </summary>
public class Scores
{
	/// <summary>
	/// One level's result of a lesson; the default (all zero, not done) is what readers get for an
	/// unknown lesson or level.
	/// </summary>
	public struct ScoreAndIsDone
	{
		public int score;
		public bool isDone;
		public int doneTaskCount;
		public int taskCount;
		public int progress;
	}

	public static string rewardKeyName = "reward";
	public static Scores currLangScores;
	public static Dictionary<string, Scores> langScoresList = new Dictionary<string, Scores>();
	/// <summary>
	/// Indexed by level, the number of the current language's lessons done on that level; null
	/// until CountLessonsDoneByLevel first runs.
	/// </summary>
	public static int[] lessonsDoneCountByLevel;

	string lang;
	int totalScore;
	int totalAdditionalScore;
	/// <summary>
	/// Lesson number to an array indexed by level; a saved array can be shorter or longer than the
	/// level count, so every reader checks bounds.
	/// </summary>
	Dictionary<int, ScoreAndIsDone[]> lessonsScores = new Dictionary<int, ScoreAndIsDone[]>();

	Scores(string lang)
	{
		this.lang = lang;
	}

	#region totals

	/// <summary>Stars of the unlocked achievements' rewards, added up again at each start (AchievementsHandler.InitAchievements)</summary>
	public static int RewardScores;

	/// <summary>Stars of all languages and of the rewards</summary>
	public static int TotalScores
	{
		get
		{
			// -1 marks scores not yet loaded, so a caller can tell it from a real zero.
			if (currLangScores == null)
			{
				return -1;
			}
			// Example: RewardScores 5 and two languages with 10 and 20 stars give 35.
			int sum = RewardScores;
			foreach (Scores sc in langScoresList.Values)
			{
				sum += sc.CurrentLangTotalScore;
			}
			return sum;
		}
	}

	/// <summary>Diamonds of all languages</summary>
	public static int TotalAdditionalScores
	{
		get
		{
			if (currLangScores == null)
			{
				return -1;
			}
			int sum = 0;
			foreach (Scores sc in langScoresList.Values)
			{
				sum += sc.CurrentLangTotalAdditionalScore;
			}
			return sum;
		}
	}

	public int CurrentLangTotalScore
	{
		get { return totalScore; }
		// Each assignment rewrites this language's file; InitTotalScores sets the field directly
		// and saves once at the end instead.
		set
		{
			totalScore = value;
			Save();
		}
	}

	public int CurrentLangTotalAdditionalScore
	{
		get { return totalAdditionalScore; }
		set
		{
			totalAdditionalScore = value;
			Save();
		}
	}

	#endregion

	#region lessons

	public ScoreAndIsDone GetLessonScoresAndIsDoneForCurrLevel(int lessonNum)
	{
		return GetLessonScoresAndIsDone(lessonNum, Settings.LevelOfDifficulty);
	}

	ScoreAndIsDone GetLessonScoresAndIsDone(int lessonNum, int level)
	{
		ScoreAndIsDone[] levels;
		// An unknown lesson or a level past the array, such as level 3 of a two-level array, gives
		// the default result.
		if (lessonsScores.TryGetValue(lessonNum, out levels) && level >= 0 && level < levels.Length)
		{
			return levels[level];
		}
		return default(ScoreAndIsDone);
	}

	public int GetScoreByLessonNum(int lessonNum)
	{
		return GetLessonScoresAndIsDoneForCurrLevel(lessonNum).score;
	}

	/// <summary>The best score of the lesson on any level</summary>
	public int GetUniversalScoreByLessonNum(int lessonNum)
	{
		ScoreAndIsDone[] levels;
		int best = 0;
		if (lessonsScores.TryGetValue(lessonNum, out levels))
		{
			// Levels past difficultyLevelsWithUniversal are ignored; best starts at 0, so only
			// negative scores give 0.
			int levelsCount = Mathf.Min(levels.Length, Features.difficultyLevelsWithUniversal);
			for (int i = 0; i < levelsCount; i++)
			{
				best = Mathf.Max(best, levels[i].score);
			}
		}
		return best;
	}

	public float GetLessonProgress(int lessonNum)
	{
		return GetLessonScoresAndIsDoneForCurrLevel(lessonNum).progress;
	}

	public void SaveScoresAndIsDoneByLevel(int lessonNum, ScoreAndIsDone[] scoresAndIsDonePerLevel)
	{
		if (scoresAndIsDonePerLevel == null)
		{
			return;
		}
		// A copy, so later changes to the caller's array do not reach the stored one; nothing is
		// written to the file here.
		lessonsScores[lessonNum] = (ScoreAndIsDone[])scoresAndIsDonePerLevel.Clone();
	}

	public void SaveCurrentLangScoreByLessonNum(int lessonNum, string levelsScoresString)
	{
		// A null or empty string leaves the lesson's stored levels and the file unchanged.
		ScoreAndIsDone[] levels = ParseLevelsScoresString(levelsScoresString);
		if (levels == null)
		{
			return;
		}
		lessonsScores[lessonNum] = levels;
		Save();
	}

	/// <summary>"score,isDone,doneTaskCount,taskCount,progress" of each level, separated by ';'</summary>
	public static string GetLevelsScoresString(LessonResult res)
	{
		if (res == null || res.scoresAndIsDonePerLevel == null)
		{
			return string.Empty;
		}
		return LevelsToString(res.scoresAndIsDonePerLevel);
	}

	static ScoreAndIsDone[] ParseLevelsScoresString(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			return null;
		}
		// Example: "12,1,4,5,80;0,0,0,5,0" gives two levels, the first with score 12, done, 4 of 5
		// tasks and progress 80. A missing or non-numeric field stays 0 or false, so "7" sets only
		// the score, and any nonzero isDone counts as done.
		string[] parts = str.Split(';');
		ScoreAndIsDone[] levels = new ScoreAndIsDone[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			string[] vals = parts[i].Split(',');
			int v;
			if (vals.Length > 0 && int.TryParse(vals[0], out v)) levels[i].score = v;
			if (vals.Length > 1 && int.TryParse(vals[1], out v)) levels[i].isDone = v != 0;
			if (vals.Length > 2 && int.TryParse(vals[2], out v)) levels[i].doneTaskCount = v;
			if (vals.Length > 3 && int.TryParse(vals[3], out v)) levels[i].taskCount = v;
			if (vals.Length > 4 && int.TryParse(vals[4], out v)) levels[i].progress = v;
		}
		return levels;
	}

	#endregion

	#region init and storage

	/// <summary>
	/// Loads the scores of every language saved on this device; the current language's become currLangScores.
	/// reset: the current language starts from zero (totals and lessons' scores); recalculate: its stars are counted again from its lessons' scores;
	/// init2minus: at app start, a language never saved gets its lessons' scores counted from their local results.
	/// </summary>
	public static void InitTotalScores(bool reset = false, bool recalculate = false, bool init2minus = false)
	{
		// The lists are built again from the files, so in-memory changes that were never saved are
		// dropped.
		langScoresList.Clear();
		string dir = GetStorageDir();
		if (Storage.DirectoryExists(dir))
		{
			string[] files = Storage.GetFileNamesList(dir);
			for (int i = 0; files != null && i < files.Length; i++)
			{
				string name = System.IO.Path.GetFileNameWithoutExtension(files[i]);
				// Only .json files are read; the file name without its extension is the language
				// key.
				if (!string.IsNullOrEmpty(name) && files[i].EndsWith(".json"))
				{
					langScoresList[name] = Load(name);
				}
			}
		}

		string currLang = Settings.Language;
		bool isSaved = langScoresList.ContainsKey(currLang);
		if (!isSaved)
		{
			// A language without a file starts empty and gets its file from the save below.
			langScoresList[currLang] = new Scores(currLang);
		}
		currLangScores = langScoresList[currLang];

		if (reset)
		{
			currLangScores.totalScore = 0;
			currLangScores.totalAdditionalScore = 0;
			currLangScores.lessonsScores.Clear();
		}
		// Only a language with no saved file is filled from local lesson results, so saved scores
		// are not overwritten.
		if (init2minus && !isSaved)
		{
			CountLessonsFromResults(true);
		}
		if (recalculate)
		{
			int sum = 0;
			// Stars become the sum of each lesson's best score over the levels; diamonds are left
			// as they are.
			foreach (int lessonNum in currLangScores.lessonsScores.Keys)
			{
				sum += currLangScores.GetUniversalScoreByLessonNum(lessonNum);
			}
			currLangScores.totalScore = sum;
		}
		currLangScores.Save();
		CountLessonsDoneByLevel();
	}

	/// <summary>reset: forgets the lessons' scores of the current language; else counts the done lessons of each level again</summary>
	public static void InitLessonsScores(bool reset)
	{
		if (currLangScores == null)
		{
			InitTotalScores();
		}
		if (reset)
		{
			currLangScores.lessonsScores.Clear();
			currLangScores.Save();
		}
		CountLessonsDoneByLevel();
	}

	public static void UpdateScoresOfAllLessonsForCurrLevel(bool recount)
	{
		if (currLangScores == null)
		{
			InitTotalScores();
			return;
		}
		if (recount)
		{
			CountLessonsDoneByLevel();
		}
	}

	static void CountLessonsDoneByLevel()
	{
		// A new array on each call, so counts never add up across calls; it stays all zeros when
		// no language is loaded.
		int levelsCount = Features.difficultyLevelsWithUniversal;
		lessonsDoneCountByLevel = new int[levelsCount];
		if (currLangScores == null)
		{
			return;
		}
		foreach (ScoreAndIsDone[] levels in currLangScores.lessonsScores.Values)
		{
			for (int l = 0; l < levelsCount && l < levels.Length; l++)
			{
				if (levels[l].isDone)
				{
					lessonsDoneCountByLevel[l]++;
				}
			}
		}
	}

	/// <summary>Counts the lessons' scores from their results saved on this device (scores of an earlier version of the app)</summary>
	public static IEnumerator MigrateAllFromLessons(bool isTotalsToo)
	{
		if (currLangScores == null)
		{
			InitTotalScores();
		}
		List<Lesson> lessons = Lesson.AllBasicLessons();
		int total = 0;
		int totalAdditional = 0;
		for (int i = 0; i < lessons.Count; i++)
		{
			LessonResult res = LessonResult.GetResultFromLocalByLesson(lessons[i].number);
			if (res != null)
			{
				res.UpdateScoreAndIsDone(true, true);
				total += res.score;
				totalAdditional += res.additionalScore;
			}
			// Yields after every tenth lesson (i = 9, 19, ...) so a coroutine run spreads the work
			// over frames.
			if (i % 10 == 9)
			{
				yield return null;
			}
		}
		if (isTotalsToo)
		{
			currLangScores.totalScore = total;
			currLangScores.totalAdditionalScore = totalAdditional;
		}
		// With no arguments this saves every loaded language, not only the current one.
		SaveScoreJsonToLocal();
		CountLessonsDoneByLevel();
	}

	static void CountLessonsFromResults(bool isTotalsToo)
	{
		IEnumerator e = MigrateAllFromLessons(isTotalsToo);
		// Runs the coroutine to its end at once, ignoring its yields, so InitTotalScores gets the
		// results within one call.
		while (e.MoveNext()) { }
	}

	/// <summary>Saves the scores of that language (the current one by default), or of all languages loaded</summary>
	public static void SaveScoreJsonToLocal(string lang = null, bool isAllLangs = true)
	{
		// With no language and isAllLangs, all loaded languages are saved; otherwise the named
		// one, or Settings.Language when lang is null.
		if (isAllLangs && lang == null)
		{
			foreach (Scores sc in langScoresList.Values)
			{
				sc.Save();
			}
			return;
		}
		Scores scores;
		if (langScoresList.TryGetValue(lang ?? Settings.Language, out scores))
		{
			scores.Save();
		}
	}

	static string GetStorageDir()
	{
		// One folder per user, so another current user reads and writes other files.
		return "/scores/" + User.GetCurrent().GetIdentifier();
	}

	void Save()
	{
		JSONObject json = new JSONObject();
		json["lang"] = lang;
		json["total"] = totalScore;
		json["additional"] = totalAdditionalScore;
		JSONObject lessons = new JSONObject();
		foreach (KeyValuePair<int, ScoreAndIsDone[]> kv in lessonsScores)
		{
			lessons[kv.Key.ToString()] = LevelsToString(kv.Value);
		}
		json["lessons"] = lessons;
		// This path must match the one Load reads and the .json filter in InitTotalScores.
		Storage.WriteString(GetStorageDir() + "/" + lang + ".json", json.ToString());
	}

	static string LevelsToString(ScoreAndIsDone[] levels)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < levels.Length; i++)
		{
			if (i > 0)
			{
				sb.Append(';');
			}
			sb.Append(levels[i].score).Append(',').Append(levels[i].isDone ? 1 : 0).Append(',').Append(levels[i].doneTaskCount).Append(',').Append(levels[i].taskCount).Append(',').Append(levels[i].progress);
		}
		return sb.ToString();
	}

	static Scores Load(string lang)
	{
		Scores scores = new Scores(lang);
		string str = Storage.ReadString(GetStorageDir() + "/" + lang + ".json");
		if (string.IsNullOrEmpty(str))
		{
			return scores;
		}
		// Unreadable JSON gives an empty Scores rather than an exception.
		JSONNode json = JSONNode.Parse(str);
		if (json == null)
		{
			return scores;
		}
		scores.totalScore = json["total"].AsInt;
		scores.totalAdditionalScore = json["additional"].AsInt;
		JSONNode lessons = json["lessons"];
		if (lessons != null)
		{
			foreach (string key in lessons.Keys)
			{
				int lessonNum;
				ScoreAndIsDone[] levels = ParseLevelsScoresString(lessons[key]);
				// A key that is not a number, or an empty levels string, drops that lesson.
				if (int.TryParse(key, out lessonNum) && levels != null)
				{
					scores.lessonsScores[lessonNum] = levels;
				}
			}
		}
		return scores;
	}

	#endregion
}
