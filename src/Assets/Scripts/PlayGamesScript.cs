/*
 * Drives achievements from app-launch streaks, task totals and lesson progress, reporting each one
 * to the local achievement handler and, for most of them, to the platform service through the
 * string-id methods. Init must run first: it creates CyvibexController.achievementHandler, which
 * every unlock and progress call in CheckDaysInARow and SetAchivements uses. CheckDaysInARow runs
 * once, 14 seconds after Init. SetAchivements can be called at any time and re-reports everything
 * the current totals allow. Platform progress goes through RoundForGPG, and UnlockAchievement is a
 * progress report of 100.
 */
using Cyvibex;
using Cyvibex.Models.Results;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class PlayGamesScript : MonoBehaviour {

	public static bool signedIn = false;
	public static bool haveAchievements = false; 
	public static List<IAchievement> achievementsList = new List<IAchievement>();

	/// <summary>
	/// Runs only through Invoke by its method name, so renaming it stops the streak check. A streak
	/// counts only at exactly 2, 3 or 7 days in a row, so a 5-day streak unlocks nothing.
	/// </summary>
	void CheckDaysInARow(){
		int aInRow = Main.DaysInARowAppLaunched();
		if(aInRow == 2){
			UnlockAchievement("ACHIEVEMENT_ID_TWO_IN_ROW");
			CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.TwoInRow, signedIn);
		}
		if(aInRow == 3){
			UnlockAchievement("ACHIEVEMENT_ID_THREE_IN_ROW");
			CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.ThreeInRow, signedIn);
		}
		if(aInRow == 7){
			UnlockAchievement("ACHIEVEMENT_ID_WEEK_IN_ROW");
			CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.WeekInRow, signedIn);
		}
	}

	public void Init(){
		CyvibexController.achievementHandler = Cyvibex.Handlers.AchievementsHandler.InitAchievements ();
		// Delayed by 14 seconds, so the launch streak is read some time after startup.
		Invoke ("CheckDaysInARow", 14);
	}

	public static void SignIn(bool silent=false){
    }

	public static void SignOut(){
	}

	public static void GoogleSignInQuestion(){
    }

    public static void SetAchivements(){
		string achIdProgress = "";
		CyvibexController.AchievementsIds achUnityId = CyvibexController.AchievementsIds.Unknown;
		// These checks are separate ifs, not else-ifs, so every lower tier is also reported: 70
		// tasks unlocks Expert, Pro, Rookie and PieceOfCake in one call.
		if(Main.totalTasksDone >=70){
			if (signedIn) {
				UnlockAchievement("ACHIEVEMENT_ID_EXPERT");
			}
			CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.Expert, signedIn);
		}
		if(Main.totalTasksDone >=25){
			if (signedIn) {
				UnlockAchievement("ACHIEVEMENT_ID_PRO");
			}
			CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.Pro, signedIn);
		}
		if(Main.totalTasksDone >=5){
			if (signedIn) {
				UnlockAchievement("ACHIEVEMENT_ID_ROOKIE");
			}
			CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.Rookie, signedIn);
		}
		if(Main.totalTasksDone >0){
			if (signedIn) {
				UnlockAchievement("ACHIEVEMENT_ID_PIECE_OF_CAKE");
			}
			CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.PieceOfCake, signedIn);
		}
		// total done - if >0 -> (total out of all)
		float progressRes = RoundForGPG(LessonResult.GetProgressTotalLessons());
		if(progressRes >0) {
			// Picks the level achievement from the current difficulty setting; 3 and any value
			// outside 0 to 2 both map to level 4.
			switch (Cyvibex.Common.Settings.LevelOfDifficulty) {
			case 0:
				achIdProgress = "ACHIEVEMENT_ID_LEVEL1_DONE";
				achUnityId = CyvibexController.AchievementsIds.Level1Done;
				break;
			case 1:
				achIdProgress = "ACHIEVEMENT_ID_LEVEL2_DONE";
				achUnityId = CyvibexController.AchievementsIds.Level2Done;
				break;
			case 2:
				achIdProgress = "ACHIEVEMENT_ID_LEVEL3_DONE";
				achUnityId = CyvibexController.AchievementsIds.Level3Done;
				break;
			case 3:
			default:
				achIdProgress = "ACHIEVEMENT_ID_LEVEL4_DONE";
				achUnityId = CyvibexController.AchievementsIds.Level4Done;
				break;
			}
			if (signedIn) {
				SetAchievementProgress(achIdProgress, progressRes);
			}
			CyvibexController.achievementHandler.SetAchievementProgress(achUnityId, progressRes, signedIn);
		}

		// introduction - if >0 -> (out of totalTasksDone=guessesMade)
		progressRes = RoundForGPG(LessonResult.GetProgressForIntroLessons());
		if(progressRes >0) {
			if (signedIn) {
				SetAchievementProgress("ACHIEVEMENT_ID_SECTION_INTRO", progressRes);
			}
			CyvibexController.achievementHandler.SetAchievementProgress(CyvibexController.AchievementsIds.SectionIntro, progressRes, signedIn);
		}

		// easter - if >0 -> (out of totalTasksDone=guessesMade)
		progressRes = RoundForGPG(LessonResult.GetProgressForEasterLessons());
		if(progressRes >0) {
			if (signedIn) {
				SetAchievementProgress("ACHIEVEMENT_ID_SECTION_EASTER", progressRes);
			}
			CyvibexController.achievementHandler.SetAchievementProgress(CyvibexController.AchievementsIds.SectionEaster, progressRes, signedIn);
		}

		// christmas - if >0 -> (out of totalTasksDone=guessesMade)
		progressRes = RoundForGPG(LessonResult.GetProgressForChristmasLessons());
		if(progressRes >0) {
			if (signedIn) {
				SetAchievementProgress("ACHIEVEMENT_ID_SECTION_CHRISTMAS", progressRes);
			}
			CyvibexController.achievementHandler.SetAchievementProgress(CyvibexController.AchievementsIds.SectionChristmas, progressRes, signedIn);
		}
	}

	/// <summary>
	/// Keeps any positive progress between 1 and 100 and turns zero or negative progress into 0. A
	/// small fraction such as 0.3 therefore becomes 1, and 150 becomes 100. The callers use 0 to
	/// skip reporting entirely.
	/// </summary>
	static float RoundForGPG(float value){
		if(value>0){
			return Mathf.Clamp(value, 1, 100);
		}
		return 0;
	}
	
	public static void UnlockAchievement(string id){
		SetAchievementProgress(id, 100);
	}

	public static void SetAchievementProgress(string id, float progress){
    }

    public static void ShowAchievementsUI()
    {
    }

    public static void GetAchievements(){
    }
}
