/*
 * Builds and animates a row or grid of star slots that shows progress on a task. CreateNewObj
 * makes the host object and stores the area size in a disabled BoxCollider. SetAnswerCount then
 * lays out the stars, and SetAnswerSelected sets which ones are gold, gray, blank, half-shown or
 * hidden. On a correct answer, AnimToCorrectAnswer turns the stars gold and flies them into a
 * result star that fills as each one arrives. That star then moves toward the upper left of the
 * screen and the score and lesson progress displays are updated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using Cyvibex.Handlers;


/// <summary>
/// Класс для стартовых ячеек со звездочками, которые заполняются при выполнении тестового задания
/// </summary>
public class AnswerItems : CyvibexController
{
    /// <summary>
    /// Parallel to answerItemObjs index by index; each entry drives the sprite on the matching
    /// object.
    /// </summary>
    private AnswerItemPoint[] answerItemPoints;
    /// <summary>
    /// The full area from creation; each layout starts from it, so repeated SetAnswerCount calls do
    /// not shrink the area cumulatively even though the collider is overwritten with the reduced
    /// size.
    /// </summary>
    private Vector3 pointsAreaSize;

    public GameObject[] answerItemObjs;
    private bool _forceOneRow;

    private tk2dSlicedSprite indicatorSpr, borderSpr;

    /// <summary>
    /// Result star shared by the correct-answer coroutines and OnDestroy; it is set to null once
    /// its fly-out finishes.
    /// </summary>
    private ResultStar rs;

    private tk2dSlicedSprite starScrt;


    #region PublicFunc
    public static AnswerItems CreateNewObj(Transform parentTrf, Vector2 size, Vector3 lPos, bool forceOneRow = false, bool isProgressAnim = false)
    {
        GameObject goItem = new GameObject("AnswItemsArea");
        goItem.transform.SetParent(parentTrf);
        goItem.transform.localPosition = lPos;

        var scrt = goItem.AddComponent<AnswerItems>();
        scrt.CreatePrefab(size, forceOneRow, isProgressAnim);
        return scrt;
    }
    #endregion

    private void CreatePrefab(Vector2 size, bool forceOneRow, bool isProgressAnim=false)
    {
        // The collider holds the area size for later layout and is disabled straight away, so it
        // takes no input.
        pointsAreaSize = gameObject.AddComponent<BoxCollider>().size = size;

        _forceOneRow = forceOneRow;
        gameObject.GetComponent<BoxCollider>().enabled = false;
    }

    private void AddAnswerPoints(int answerCount, int minCount, bool isInvisible = false)
    {
        // Layout: forced one row puts every star in a single row, and fewer than 6 also gives one
        // row but at height divided by 1.8. Six gives 2×3, seven and eight give 2×4, and nine or
        // more give 2×5.
        Vector2 interval = pointsAreaSize;
        int row = 1;
        int column = 1;
        if (_forceOneRow)
        {
            row = 1;
            column = answerCount;
        }
        else if (answerCount < 6)
        {
            if (!_forceOneRow)
            {
                interval.y /= 1.8f;
            }
            row = 1;
            column = answerCount;
        }
        else if (answerCount == 6)
        {
            row = 2;
            column = answerCount / 2;
        }
        else if (answerCount == 7)
        {
            row = 2;
            column = 4;
        }
        else if (answerCount == 8)
        {
            row = 2;
            column = answerCount / 2;
        }
        else if (answerCount >= 9)
        {
            row = 2;
            column = 5;
        }

        // Created only to read the blank texture path, so the template sprite matches the points
        // built below.
        AnswerItemPoint dummy = new AnswerItemPoint();

        GameObject prefab = SpriteWithMask.CreateSpriteFromTexture(string.Empty, null, new Vector2(50, 50), dummy.spriteTextureBlank).gameObject;
        // Shrinks the area to 95% and writes it to the collider before the prefabs are placed
        // inside it.
        interval *= 0.95f;
        gameObject.GetComponent<BoxCollider>().size = interval;
        answerItemObjs = TaskUtils.CreatePrefabsInArea(prefab, null, gameObject, answerCount, column, row, new Vector2(interval.x * 0.1f, interval.y * 0.4f), -1f, false, forceBreak: true);

        int count = answerItemObjs.Length;
        answerItemPoints = new AnswerItemPoint[count];
        for (int i = 0; i < count; i++)
        {
            answerItemObjs[i].GetComponent<BoxCollider>().enabled = false;

            answerItemObjs[i].GetComponent<ItemAnim>().startPosition = answerItemObjs[i].transform.localPosition;

            answerItemPoints[i] = new AnswerItemPoint();
            answerItemPoints[i].sprite = answerItemObjs[i].GetComponent<SpriteWithMask>();
            answerItemPoints[i].ItemState = AnswerItemPoint.State.Blank;
            // Shows indices 0 to minCount inclusive in full and hides the rest; for example,
            // minCount 2 with five stars shows stars 0–2 and hides 3–4. With minCount -1, no mode
            // is set.
            if (minCount > -1)
            {
                if (i <= minCount)
                {
                    answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Full;
                }
                else
                {
                    answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Hidden;
                }
            }
        }

        // Hidden must be applied before isInvisible is set, because the setter ignores changes
        // once the flag is true.
        if (isInvisible)
        {
            for (int i = 0; i < answerItemPoints.Length; i++)
            {
                answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Hidden;
                answerItemPoints[i].isInvisible = true;
            }
        }

        // The template is destroyed once the copies exist.
        Destroy(prefab);
    }

    public void SetAnswerCount(int answerCount, int minCount = -1, bool isInvisible = false)
    {
        // Old objects are destroyed before the new layout; if answerCount is 0 or less, the array
        // still refers to the destroyed objects.
        if (answerItemObjs != null && answerItemObjs.Length > 0)
        {
            foreach (GameObject itm in answerItemObjs)
            {
                Destroy(itm);
            }
        }

        if (answerCount > 0)
        {
            AddAnswerPoints(answerCount, minCount, isInvisible);
        }
    }

    public void SetAnswerSelected(int selectedAnswerCount, int minCount = -1, bool isStarsAnswersCorrect = true)
    {
        StartCoroutine(AnimSetAnswerSelectedIe(selectedAnswerCount, minCount, isStarsAnswersCorrect));
    }
    /// <summary>
    /// Entries before selectedAnswerCount become gold, or gray when answers are wrong. The entry at
    /// selectedAnswerCount is the next empty slot, and the rest depend on minCount. Example:
    /// selected 2, minCount 4, six stars: 0–1 gold, 2 blank full and pulsing, 3 full, 4 half, 5
    /// hidden.
    /// </summary>
    private IEnumerator AnimSetAnswerSelectedIe(int selectedAnswerCount, int minCount, bool isStarsAnswersCorrect)
    {
        if (selectedAnswerCount >= 0 && answerItemObjs != null)
        {
            for (int i = 0; i < answerItemObjs.Length; i++)
            {
                // A destroyed or missing entry ends the pass, leaving later stars unchanged.
                if (answerItemObjs[i] == null)
                {
                    break;
                }
                if (i < selectedAnswerCount)
                {
                    // Stars newly turning gold or gray appear 0.1 s apart; already-selected stars,
                    // or a task answered fully correctly, get no delay.
                    if (!answerItemPoints[i].selected && Task.CurrentTask != null && !Task.CurrentTask.isAllCorrect)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    answerItemPoints[i].ItemState = isStarsAnswersCorrect ? 
                        AnswerItemPoint.State.Gold :
                        AnswerItemPoint.State.Gray;
                    answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Full;
                }
                else if (minCount > -1 && i == selectedAnswerCount)
                {
                    answerItemPoints[i].ItemState = AnswerItemPoint.State.Blank;
                    // Half-shown here once the minimum is already reached, or when minCount is 0.
                    answerItemPoints[i].DisplayMode = selectedAnswerCount < minCount && minCount > 0 ? AnswerItemPoint.Mode.Full : AnswerItemPoint.Mode.Half;
                }
                else if (minCount > -1)
                {
                    answerItemPoints[i].ItemState = AnswerItemPoint.State.Blank;
                    if (minCount>0)
                    {
                        if(i==minCount)
                        {
                            answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Half;
                        }
                        else if (i < minCount)
                        {
                            answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Full;
                        }
                        else if (i > minCount)
                        {
                            answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Hidden;
                        }
                    }
                    else
                    {
                        answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Hidden;
                    }
                    
                }
                else
                {
                    answerItemPoints[i].ItemState = AnswerItemPoint.State.Blank;
                    answerItemPoints[i].DisplayMode = AnswerItemPoint.Mode.Full;
                }

                // Pulses the next empty slot as a hint, but only when it is fully shown and there
                // is more than one star.
                if (answerItemPoints.Length >1 && selectedAnswerCount >= 0 && i == selectedAnswerCount && answerItemPoints[i].DisplayMode == AnswerItemPoint.Mode.Full)
                {
                    answerItemPoints[i].AnimBlank();
                }
            }
        }
        yield return null;
    }

	public void AnimToCorrectAnswer()
	{
		StartCoroutine (AnimToCorrectAnswerIe ());
	}
	/// <summary>
	/// Creates the result star near zero scale and bounces it to full size with the current task's
	/// points. It then turns each star gold 0.1 s apart with a 1.25× pulse that ends at normal
	/// size, and chains into AnimAnswItemsIe.
	/// </summary>
	private IEnumerator AnimToCorrectAnswerIe()
	{
		rs = ResultStar.Create (_LessonScene.transform, 0f, 0);
		rs.transform.localPosition = new Vector3 (0f, CyvibexController.doneStarPosY, transform.position.z - CyvibexController.padding);
		rs.transform.localScale = CyvibexController.nearZeroVector;
		rs.transform.DOScale (1f, 0.3f).SetEase (Ease.OutBounce);

		rs.Score = _LessonScene.GetCurrentTaskScript ().GetTaskPoints ();

		if (answerItemObjs != null)
		{
            for (int i = 0; i < answerItemObjs.Length; i++)
			{
				if(answerItemObjs[i] == null)
				{
                    // Exits the whole coroutine, so AnimAnswItemsIe does not run when an entry is
                    // missing.
                    yield break;
				}
				yield return new WaitForSeconds (0.1f);
				answerItemPoints [i].ItemState = AnswerItemPoint.State.Gold;
				answerItemPoints [i].DisplayMode = AnswerItemPoint.Mode.Full;

				answerItemPoints [i].sprite.transform.DOScale (1.25f, 0.2f).SetLoops (2, LoopType.Yoyo);
			}
		}
		else
		{
			// With no stars to fly, the score panel is updated here directly.
			StarScorePanel.Instance.UpdateScore ();
		}

        StartCoroutine (AnimAnswItemsIe ());
	}

    public void DoFade(float value, float duration = 0.2f)
    {
        if (answerItemObjs == null || answerItemObjs.Length == 0)
        {
            return;
        }

        for (int i = 0; i < answerItemObjs.Length; i++)
        {
            if (answerItemObjs[i] != null)
            {
                answerItemObjs[i].GetComponent<SpriteWithMask>().DoFade(value, duration);
            }
        }
    }

	/// <summary>
	/// Each star flies to the result star's position, keeping its own z, over 1/N seconds, and the
	/// flights start 1/N seconds apart, so the whole run takes about one second. On arrival a star
	/// collapses and the fill rises to (index+1)/N; with four stars the fill goes 0.25, 0.5, 0.75,
	/// 1.
	/// </summary>
	public IEnumerator AnimAnswItemsIe()
	{
		yield return new WaitForSeconds(0.2f);
        

        bool isEndAnim = false;
		Vector3 newPos = new Vector3 (0f, CyvibexController.doneStarPosY, -1f); 
		if (answerItemObjs != null)
		{
			float dur = 1f/answerItemObjs.Length;

            if (rs != null)
            {
                rs.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBounce);
                rs.Fill = 0f;
            }
			for (int i = 0; i < answerItemObjs.Length; i++) 
			{
				if (answerItemObjs != null && answerItemObjs [i] != null)
				{
					// Copies the loop variable so each completion callback sees its own index.
					int index = i;
					newPos.z = answerItemObjs[i].transform.position.z;
					answerItemObjs[i].transform.DOMove (newPos, dur).OnComplete (() => 
					{
						answerItemObjs[index].transform.localScale = CyvibexController.nearZeroVector;

                        if (rs != null)
                        {
                            rs.Fill = (float)(index + 1) / (float)answerItemObjs.Length;
                            // Only the last star's arrival starts the fly-out, and only while rs
                            // exists.
                            if (index == answerItemObjs.Length - 1)
                            {
                                isEndAnim = true;

                                StartCoroutine(StarFlyIe());
                            }
                        }
					});
                }

				yield return new WaitForSeconds(dur);
			}
		}

		int count = 0;
		// Waits for the last arrival, capped at 300 frames, so the coroutine still ends if the
		// final callback never sets the flag.
		while (!isEndAnim && count < 300) 
		{
			count++;
			yield return null;
		}
	}

	private IEnumerator StarFlyIe()
	{
        if (rs != null)
        {
            yield return new WaitForSeconds(1.2f);

            float dur = 0.4f;

            // The target lies near the screen's upper-left corner; the shrink to 0.2 starts at 10%
            // of the move and lasts 90%, so both end together at 0.4 s.
            Vector3 newPos = new Vector3(-CyvibexController.ScreenWidth * 0.42f, CyvibexController.ScreenHeight * 0.485f, rs.transform.localPosition.z - CyvibexController.padding);
            Sequence seq = DOTween.Sequence();
            seq.Append(rs.transform.DOLocalMove(newPos, dur).SetEase(Ease.OutQuad));
            seq.Insert(dur * 0.1f, rs.transform.DOScale(Vector3.one * 0.2f, dur * 0.9f));

            seq.OnComplete(() =>
            {
                Destroy(rs.gameObject);
                rs = null;
                StartCoroutine(UpdateProgressIe());
            });

            // Runs when the sequence starts, not when the star lands.
            StarScorePanel.Instance.UpdateScore();
        }

        yield return null;
    }

    private IEnumerator UpdateProgressIe()
    {
        yield return new WaitForSeconds(0.15f);
        int tempIndex;
        if (ScorePanel.lessonProgressInd != null)
        {
            // Sets the lesson progress indicator to the count of finished tasks; the out index is
            // discarded.
            ScorePanel.lessonProgressInd.SetProgressInPart(_LessonScene.DoneTasksCount(out tempIndex), true);
        }
    }
    private void OnDestroy()
    {
		if (starScrt != null)
		{
			Destroy (starScrt.gameObject);
		}
        // Removes a result star left behind when this object is destroyed before the fly-out
        // completes.
        if (rs != null)
        {
            Destroy(rs.gameObject);
        }
        StarScorePanel.Instance.UpdateScoreOnly();
    }
}
