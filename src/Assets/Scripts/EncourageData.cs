/*
 * Holds static encouragement data taken from a system lesson's task and uses it to pick and voice
 * a feedback phrase after the learner acts. SetAudioData fills the state from either a dummy task
 * (text and audio dictionaries) or an animated story (phrase frames, text images and one voiceover
 * source), and ResetAudioData clears part of it. Each picker chooses a key category from lesson
 * progress and the current task, rotates through matching keys, and returns the text plus audio
 * key or keys: GetNextEncouragementN works on dummy data and GetNextEncouragement on story data.
 * The matching coroutine, PlayNextEncourageIe or PlayNextEncouragementIe, then plays that audio
 * and waits for it to end. Both rotations share one per-prefix position map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyvibex;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Models;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.Utils;
using UnityEngine;

public class EncourageData : CyvibexController
{
    /// <summary>
    /// Phrase frames from the last loaded animated story; GetNextEncouragement checks its keys
    /// against their phraseText, and PlayNextEncouragementIe passes them to PlayKeyAudio.
    /// </summary>
    public static storyFrame[] encourageAudioFrames;
    /// <summary>
    /// Keys of the story's text images, index-aligned with encourageTexts, so a position found by
    /// FindNext reads both arrays.
    /// </summary>
    public static string[] encourageTextsKeys;
    public static string[] encourageTexts;
    /// <summary>
    /// Copy of each frame's phraseText in frame order; GetNextEncouragement does nothing while it
    /// is null or empty.
    /// </summary>
    public static string[] encourageAudioKeys;
    public static string[] encourageAudioPaths;

    public static bool newMode = true;
    private static bool isLoaded = false;
    public static bool IsLoaded => isLoaded;

    /// <summary>
    /// Dummy task from the last system lesson that had one; its dummyTexts and dummyAudios feed
    /// GetNextEncouragementN and PlayNextEncourageIe.
    /// </summary>
    private static TaskDummy taskD;

    /// <summary>
    /// Last matched index per prefix, shared by FindNextKey and FindNext so each call moves on to
    /// the next match; the stored index is read as a position in whatever list is passed next.
    /// </summary>
    private static Dictionary<string, int> prefixesLast = new Dictionary<string, int>();

    /// <summary>
    /// Loads encouragement data only for system lessons, from the task with taskId; the task's type
    /// selects which fields are filled, and any other type leaves everything unchanged.
    /// </summary>
    public static void SetAudioData(Lesson l, int taskId)
    {
        if (l != null && l.isSystem) {
            var curTask = l.GetTaskById(taskId);

            // A dummy task only replaces taskD; story arrays from an earlier call stay as they
            // were.
            if (curTask.type == "dummy") {
                taskD = (TaskDummy) curTask;
                if (taskD != null && taskD.dummyTexts != null)
                {
                    isLoaded = true;
                }
            } else if (curTask.isAnimatedStory) {
                TaskAnimatedStory task = (TaskAnimatedStory) curTask;
                if (task != null && task.FramesData != null && task.storyImages != null) {
                    encourageAudioFrames = task.FramesData;
                    encourageAudioKeys = new string[encourageAudioFrames.Length];
                    for (int i = 0; i < encourageAudioFrames.Length; i++)
                        encourageAudioKeys[i] = encourageAudioFrames[i].phraseText;

                    // Text images are the story images with neither a spine nor an image path but
                    // with a key.
                    List<storyImage> encourageTextImages = new List<storyImage>();
                    for (int i = 0; i < task.storyImages.Length; i++) {
                        storyImage si = task.storyImages[i];
                        if (si.storySpine == null && string.IsNullOrEmpty(si.imagePath) && !string.IsNullOrEmpty(si.key))
                            encourageTextImages.Add(si);
                    }

                    // Sorts by position.z from highest to lowest, because b is compared to a, so
                    // rotation order follows depth. Example: z values 1, 5, 3 give the order 5, 3,
                    // 1.
                    encourageTextImages.Sort(delegate(storyImage a, storyImage b) {
                        return b.position.z.CompareTo(a.position.z);
                    });
                    encourageTexts = new string[encourageTextImages.Count];
                    encourageTextsKeys = new string[encourageTextImages.Count];
                    for (int i = 0; i < encourageTextImages.Count; i++) {
                        encourageTextsKeys[i] = encourageTextImages[i].key;
                        encourageTexts[i] = encourageTextImages[i].textContent;
                    }

                    // The callback destroys any earlier encouragement source before keeping the
                    // new one; isLoaded below is set right after the request, not inside the
                    // callback.
                    if (task.voiceoverAudioPath != null) {
                        Storage.GetAudioSource(task.voiceoverAudioPath, delegate(StreamingAudioSourceInterop source) {
                            if (voiceoOver4Encouragement.audioSource != null)
                                voiceoOver4Encouragement.audioSource.Destroy();

                            voiceoOver4Encouragement.audioSource = source;
                            if (source != null)
                                voiceoOver4Encouragement.audioSource.outputGroup = soundControl.voiceGroup2;
                        });
                    }

                    isLoaded = true;
                }
            }
        }
    }

    /// <summary>
    /// Drops the story frames, text keys and the encouragement source reference, and clears
    /// isLoaded; taskD, encourageTexts, encourageAudioKeys and the rotation positions in
    /// prefixesLast are kept.
    /// </summary>
    public static void ResetAudioData()
    {
        voiceoOver4Encouragement.audioSource = null;
        encourageAudioFrames = null;
        encourageTextsKeys = null;
        isLoaded = false;
    }

    /// <summary>
    /// Picks a phrase from the dummy task's texts; returns empty text and an empty audioKey unless
    /// the voiceover feature is on and the dummy task has audio. isGirl is ref because the method
    /// may flip it when the preferred voice variant has no audio.
    /// </summary>
    public static string GetNextEncouragementN(bool isSad, ref bool isGirl, TaskScript taskScript, out string audioKey)
    {
        audioKey = string.Empty;
        string resText = "";

        if (Features.HasFlag("enableSysScenesVoiceover") && taskD != null
                                                        && taskD.dummyAudios != null && taskD.dummyAudios.Keys.Count > 0
                                                        && taskScript != null && taskScript.CurrentTask != null) {
            string textKey = isSad ? "[n_done]" : "[done]";

            int countAll = 1;
            // Share of done tasks as a percentage. Example: 3 of 4 done gives 75, which for a
            // happy result selects "[near_end]" below.
            float done_percentif = ((float) _LessonScene.DoneTasksCount(out countAll) / countAll) * 100;

            // Category order matters: a fully done lesson wins unless the postroll check says
            // otherwise, then movie-like tasks, then the per-task rules, where later assignments
            // override earlier ones.
            if (done_percentif == 100 && !_LessonNavigation.isNextPostrollLastAndNotViewed()) {
                textKey = "[done-lesson]";
            } else if (taskScript.CurrentTask.isAnimatedStory || taskScript.CurrentTask.type == "slideshow") {
                textKey = isSad ? "[n_done-movie]" : "[done-movie]";
            } else {
                if (taskScript.CurrentTask.type == "choose_answers") {
                    TaskChooseAnswers curTask = (TaskChooseAnswers) taskScript.CurrentTask;
                    if (isSad) {
                        if (!curTask.allAnswersCorrect && curTask.choice == TaskChooseAnswers.Choice.Multiple
                            && taskScript.SelectedAnswCount > 0 && taskScript.SelectedAnswCount < curTask.minCorrectAnswers)
                        {
                            textKey = "[need_answer]";
                        }
                    } else if (curTask.allAnswersCorrect) {
                        textKey = "[any_answer]";
                    }
                }

                // Runs after the choose_answers rule, so progress of 75 or more replaces
                // "[any_answer]", and a colorize task at 80 percent or more replaces both.
                if (!isSad) {
                    if (done_percentif >= 75)
                        textKey = "[near_end]";

                    if (taskScript.CurrentTask.type == "colorize_image" && taskScript.completionInPercent >= 80)
                        textKey = "[done-colorize]";
                }
            }

            // Keys are matched by substring, so the prefix "[done]" finds "[done]x" but not
            // "[n_done]x".
            List<string> encourageKeys = taskD.dummyTexts.Keys.ToList();
            string curKey = FindNextKey(encourageKeys, textKey);

            // When the chosen category has no key, falls back to the plain done or not-done
            // category, which also advances that category's rotation.
            if (curKey == null) {
                textKey = isSad ? "[n_done]" : "[done]";
                curKey = FindNextKey(encourageKeys, textKey);
            }

            string keyToSpeech = string.Empty;
            if (curKey != null) {
                resText = taskD.dummyTexts[curKey];
                // The speech part is the text after the last ']'; a key with nothing after it
                // yields no audio key, though resText is still returned.
                int lastIndexOf = curKey.LastIndexOf(']');
                if (lastIndexOf > -1)
                    keyToSpeech = curKey.Substring(lastIndexOf + 1);
            }

            // With the IxvoDor flavor and isGirl set, the audio key gets a "{g}" prefix in front
            // of curKey.
            string voiceAudioKey = (isGirl && AppConfig.flavor == AppConfig.Flavor.IxvoDor ? "{g}" : string.Empty) + curKey;
            if (!string.IsNullOrEmpty(keyToSpeech)) {

                audioKey = voiceAudioKey;

                // If this key isn't found then change g key
                if (!taskD.dummyAudios.Keys.Contains(audioKey) && AppConfig.flavor == AppConfig.Flavor.IxvoDor) {
                    // Switches to the other variant and reports it through isGirl; the switched
                    // key is not checked against dummyAudios here, so PlayNextEncourageIe may
                    // still find no path for it.
                    if (isGirl) {
                        audioKey = audioKey.Replace("{g}", string.Empty);
                        isGirl = false;
                    } else {
                        audioKey = "{g}" + audioKey;
                        isGirl = true;
                    }
                }
            }
        }

        return resText;
    }

    /// <summary>
    /// Returns the next key containing prefix, searching from just after the last match to the end,
    /// then wrapping from the start up to and including that match; returns null when nothing
    /// matches or the list is null or empty. Example: keys A[done], B, C[done] with prefix [done]
    /// give A, then C, then A again.
    /// </summary>
    public static string FindNextKey(List<string> keyList, string prefix)
    {
        int foundIndex = -1;
        int lastIndex = prefixesLast.ContainsKey(prefix) ? prefixesLast[prefix] : -1;

        if (keyList != null && keyList.Count > 0) {
            int i = lastIndex == -1 ? 0 : lastIndex + 1;
            for (; i < keyList.Count; i++) {
                if (keyList[i].IndexOf(prefix) > -1) {
                    foundIndex = i;
                    break;
                }
            }

            if (foundIndex == -1) {
                // The wrap-around bound includes lastIndex itself, so a single matching key is
                // returned on every call.
                for (int j = 0; j < (lastIndex == -1 ? keyList.Count : Math.Min(lastIndex + 1, keyList.Count)); j++) {
                    if (keyList[j].IndexOf(prefix) > -1) {
                        foundIndex = j;
                        break;
                    }
                }
            }

            // Only a successful match moves the stored position; a miss leaves the old one.
            if (foundIndex > -1) {
                if (prefixesLast.ContainsKey(prefix))
                    prefixesLast[prefix] = foundIndex;
                else
                    prefixesLast.Add(prefix, foundIndex);
            }
        }

        return foundIndex > -1 ? keyList[foundIndex] : null;
    }

    /// <summary>
    /// Story-data counterpart of GetNextEncouragementN with the same category rules and different
    /// tags; it returns the text and fills keys with candidate phrase keys to try against
    /// encourageAudioFrames.
    /// </summary>
    public static string GetNextEncouragement(bool isSad, ref bool isGirl, TaskScript taskScript, out List<string> keys)
    {
        keys = new List<string>();
        string resText = "";

        if (Features.HasFlag("enableSysScenesVoiceover") && encourageAudioKeys != null && encourageAudioKeys.Length > 0 
            && taskScript != null && taskScript.CurrentTask != null) {
            string textKey = isSad ? "[sad]" : "[scs]";

            int countAll = 1;
            float done_percentif = ((float) _LessonScene.DoneTasksCount(out countAll) / countAll) * 100;
            if (done_percentif == 100 && !_LessonNavigation.isNextPostrollLastAndNotViewed()) {
                textKey = "[don]";
            } else if (taskScript.CurrentTask.isAnimatedStory || taskScript.CurrentTask.type == "slideshow") {
                textKey = isSad ? "[sad][mc]" : "[mov]";
            } else {
                if (taskScript.CurrentTask.type == "choose_answers") {
                    TaskChooseAnswers curTask = (TaskChooseAnswers) taskScript.CurrentTask;
                    if (isSad) {
                        if (!curTask.allAnswersCorrect && curTask.choice == TaskChooseAnswers.Choice.Multiple
                            && taskScript.SelectedAnswCount > 0 && taskScript.SelectedAnswCount < curTask.minCorrectAnswers) {
                            textKey = "[ann]";
                        }
                    } else if (curTask.allAnswersCorrect) {
                        textKey = "[ans]";
                    }
                }

                if (!isSad) {
                    if (done_percentif >= 75)
                        textKey = "[end]";

                    if (taskScript.CurrentTask.type == "colorize_image" && taskScript.completionInPercent >= 80)
                        textKey = "[col]";
                }
            }

            // curKey is the text key with the category tag removed. Example: "[scs]07" with tag
            // "[scs]" gives "07".
            string curKey = string.Empty;
            int curIndex = FindNext(encourageTextsKeys, textKey);
            if (curIndex > -1) {
                resText = encourageTexts[curIndex];
                curKey = encourageTextsKeys[curIndex].Replace(textKey, string.Empty);
            } else {
                textKey = isSad ? "[sad]" : "[scs]";
                curIndex = FindNext(encourageTextsKeys, textKey);
                if (curIndex > -1) {
                    resText = encourageTexts[curIndex];
                    curKey = encourageTextsKeys[curIndex].Replace(textKey, string.Empty);
                }
            }

            // Audio keys are built as an optional "[g]", then the category tag, then curKey, so
            // "[scs]07" without the flag gives the first key "[scs]07".
            string keyToSpeech = (isGirl && AppConfig.flavor == AppConfig.Flavor.IxvoDor ? "[g]" : string.Empty) + textKey;
            if (!string.IsNullOrEmpty(curKey)) {

                string key_n = keyToSpeech + curKey;
                keys.Add(key_n);

                // For the plain sad tag, a second key with "[mc]" after the tag is added, so
                // either form can match a frame.
                if (textKey == "[sad]" && curKey.IndexOf("[mc]") == -1) {
                    key_n = keyToSpeech + "[mc]" + curKey;
                    keys.Add(key_n);
                }
                // Looks for any frame whose phraseText equals one of the keys; if none matches,
                // the block below swaps the "[g]" prefix on every key.
                bool isExist = false;
                for (int i = 0; i < encourageAudioFrames.Length; i++) {
                    if (keys.Contains(encourageAudioFrames[i].phraseText)) {
                        isExist = true;
                        break;
                    }
                }

                // If this key isn't found then change g key
                if (!isExist && AppConfig.flavor == AppConfig.Flavor.IxvoDor) {
                    if (isGirl) {
                        for (int i = 0; i < keys.Count; i++)
                            keys[i] = keys[i].Replace("[g]", string.Empty);

                        isGirl = false;
                    } else {
                        for (int i = 0; i < keys.Count; i++)
                            keys[i] = "[g]" + keys[i];

                        isGirl = true;
                    }
                }
            }
        }

        return resText;
    }

    /// <summary>
    /// Plays the dummy-task audio for audioKey, or the current task's own encourage voiceover when
    /// it has one, and yields until the clip has had time to finish.
    /// </summary>
    public static IEnumerator PlayNextEncourageIe(string audioKey)
    {
        float playDur = 0;

        Task curTask = _LessonScene != null && _LessonScene.GetCurrentTaskScript() != null ? _LessonScene.GetCurrentTaskScript().CurrentTask : null;
        string path = string.Empty;
        string dir = string.Empty;
        // The task-level path takes precedence; each path is appended directly to its lesson's
        // audiosPath.
        if (curTask != null && !string.IsNullOrEmpty(curTask.encourageVoiceOverPath)) {
            dir = _LessonScene.lesson.audiosPath;
            path = curTask.encourageVoiceOverPath;
        } else if (taskD != null && taskD.dummyAudios != null && taskD.dummyAudios.Keys.Count > 0 && 
                taskD.dummyAudios.Keys.Contains(audioKey)) {
            dir = taskD.lesson.audiosPath;
            path = taskD.dummyAudios[audioKey];
        }
        if(!string.IsNullOrEmpty(path)) {
            path = dir + path;
            if (Storage.FileExists(path)) {
                bool isL = false;
                
                // The callback destroys any earlier answer source, starts playback and records the
                // duration, using 1 second when the duration is NaN. A null source leaves playDur
                // at 0.
                Storage.GetAudioSource(path, delegate(StreamingAudioSourceInterop audioSource) {
                    if (voiceOver4Answers.audioSource != null)
                        voiceOver4Answers.audioSource.Destroy();

                    voiceOver4Answers.audioSource = audioSource;
                    if (audioSource != null)
                        voiceOver4Answers.audioSource.outputGroup = soundControl.voiceGroup2;
                    voiceOver4Answers.PlayAudio(false);
                    isL = true;
                    if (audioSource != null)
                        playDur = !float.IsNaN(voiceOver4Answers.audioSource.duration) ? voiceOver4Answers.audioSource.duration : 1f;
                });

                // Waits one frame at a time for the callback, giving up after 500 frames so the
                // coroutine cannot hang; playDur may then still be 0.
                int n = 0;
                while (!isL && n++ < 500) {
                    yield return null;
                }

                // Stops the main voiceover only when the new clip reported a positive duration, so
                // a failed load leaves it playing.
                if (voiceOverAudio != null) {
                    if (voiceOverAudio.IsPlaying() || voiceOverAudio.IsPausing()) {
                        if (playDur > 0)
                            voiceOverAudio.StopAudio();
                    }
                }

                // Waits at least half a second: a 2.3 second clip waits 2.3, while a duration of 0
                // or 0.3 waits 0.5.
                if (playDur > 0.5f) {
                    yield return new WaitForSeconds(playDur);
                } else 
                    yield return new WaitForSeconds(0.5f);
            } else 
                Dbg.LogWarning("Audio ecourage not exist! path" + path);
        }
    }

    /// <summary>
    /// Voices a phrase from GetNextEncouragement after delay seconds; a delay of -1 or less skips
    /// the wait. Nothing plays unless SetAudioData loaded an encouragement source and sound is on.
    /// </summary>
    public static IEnumerator PlayNextEncouragementIe(List<string> keys, float delay, bool testMode = false)
    {
        if (delay > -1)
            yield return new WaitForSeconds(delay);

        if (voiceoOver4Encouragement.audioSource != null && Settings.SoundOn) {
            Task curTask = _LessonScene != null && _LessonScene.GetCurrentTaskScript() != null ? _LessonScene.GetCurrentTaskScript().CurrentTask : null;
            string path = curTask != null ? curTask.encourageVoiceOverPath : string.Empty;
            float playDur = 0;
            // A task-level voiceover is loaded and played as in PlayNextEncourageIe; otherwise
            // PlayKeyAudio gets the frames and keys, and its returned value is used as the
            // duration below.
            if (!string.IsNullOrEmpty(path)) {
                path = _LessonScene.lesson.audiosPath + path;
                bool isL = false;

                Storage.GetAudioSource(path, delegate(StreamingAudioSourceInterop audioSource) {
                    if (voiceOver4Answers.audioSource != null)
                        voiceOver4Answers.audioSource.Destroy();

                    voiceOver4Answers.audioSource = audioSource;
                    if (audioSource != null)
                        voiceOver4Answers.audioSource.outputGroup = soundControl.voiceGroup2;
                    voiceOver4Answers.PlayAudio(false);
                    isL = true;
                    if (audioSource != null)
                        playDur = !float.IsNaN(voiceOver4Answers.audioSource.duration) ? voiceOver4Answers.audioSource.duration : 1f;
                });
                int n = 0;
                while (!isL && n++ < 500) {
                    yield return null;
                }
            } else
                playDur = voiceoOver4Encouragement.PlayKeyAudio(encourageAudioFrames, keys, testMode);

            if (voiceOverAudio != null) {
                if (voiceOverAudio.IsPlaying() || voiceOverAudio.IsPausing()) {
                    if (playDur > 0)
                        voiceOverAudio.StopAudio();
                }
            }

            if (playDur > 0.5f) {
                yield return new WaitForSeconds(playDur);
            } else 
                yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Array form of FindNextKey that returns the index instead of the key, or -1 when none
    /// matches, so callers can read encourageTexts at the same position; it shares prefixesLast
    /// with FindNextKey.
    /// </summary>
    public static int FindNext(string[] encourageKeys, string prefix)
    {
        int foundIndex = -1;
        int lastIndex = prefixesLast.ContainsKey(prefix) ? prefixesLast[prefix] : -1;

        if (encourageKeys != null && encourageKeys.Length > 0) {
            int i = lastIndex == -1 ? 0 : lastIndex + 1;
            for (; i < encourageKeys.Length; i++) {
                if (encourageKeys[i].IndexOf(prefix) > -1) {
                    foundIndex = i;
                    break;
                }
            }

            if (foundIndex == -1) {
                for (int j = 0; j < (lastIndex == -1 ? encourageKeys.Length : Math.Min(lastIndex + 1, encourageKeys.Length)); j++) {
                    if (encourageKeys[j].IndexOf(prefix) > -1) {
                        foundIndex = j;
                        break;
                    }
                }
            }

            if (foundIndex > -1) {
                if (prefixesLast.ContainsKey(prefix))
                    prefixesLast[prefix] = foundIndex;
                else
                    prefixesLast.Add(prefix, foundIndex);
            }
        }

        return foundIndex;
    }
}
