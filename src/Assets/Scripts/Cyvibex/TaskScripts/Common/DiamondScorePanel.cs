/*
 * Keeps one diamond score panel as a static instance, loaded from a prefab the first time Instance
 * is read. Awake registers the new panel and names it. It also adds a BoxCollider and, when
 * AppConfig.EnableStore is on, a ButtonS that SubscribeOnClick forwards handlers to.
 * AddAdditionalScore unlocks a 3000-diamond achievement, and UpdateScore takes its value from
 * Scores.TotalAdditionalScores before the base refresh.
 */
using System;
using UnityEngine;
using Cyvibex.Handlers;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts.Common {
    public class DiamondScorePanel : ScorePanel {
        private static DiamondScorePanel instance;
        public static ButtonS ButtonScript;
        private static bool achievementUnlocked;

        public static DiamondScorePanel Instance {
            get {
                if (instance == null) {
                    instance = ((GameObject) Instantiate(Resources.Load("Prefabs/Tasks/Common/score_frame"))).GetComponent<DiamondScorePanel>();
                }
                return instance;
            }
        }

        public static void SubscribeOnClick(Action<int> onClick) {
            // Reading Instance creates the panel if needed, but handlers are only added when
            // ButtonScript exists.
            if (Instance != null && ButtonScript != null) {
                ButtonScript.SubscribeOnButtonClick(onClick);
            }
        }

        public static void DestroyInstance() {
            if (instance != null) {
                instance.enabled = false;
                if (instance.transform != null) {
                    TaskUtils.DestroyTrf(instance.transform);
                }
                // Clearing instance lets the next Instance read load a fresh prefab; ButtonScript
                // and achievementUnlocked are static and keep their values.
                instance = null;
            }
        }

        void Awake() {
            base.OnAwake();
            instance = this;
            base.spineName = name = "diamond_score";
            DirectionToShiftScoreBoard = -1;

            instance.gameObject.AddComponent<BoxCollider>();

            if (AppConfig.EnableStore) {
                ButtonScript = instance.gameObject.AddComponent<ButtonS>();
            }
        }

        public override void AddAdditionalScore(int scoreToAdd) {
            Dbg.LogDebug("DIAMONDS: AddAdditionalScore actualScore = " + actualScore + " + " + scoreToAdd + " = " + (actualScore + scoreToAdd), Color.cyan);
            base.AddAdditionalScore(scoreToAdd);
            Dbg.LogDebug("---- diamond count: " + actualScore);

            // achievementUnlocked is static, so the unlock runs at most once per run of the app;
            // while achievementHandler is null the check is retried on later additions.
            if (!achievementUnlocked && CyvibexController.achievementHandler != null && actualScore >= 3000) {
                if (PlayGamesScript.signedIn) {
                    PlayGamesScript.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
                }
                
                CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.Diamonds3000, PlayGamesScript.signedIn);
                achievementUnlocked = true;
            }
        }

        public override void UpdateScore() {
            this.actualScore = Scores.TotalAdditionalScores;
            base.UpdateScore();
        }
    }
}
