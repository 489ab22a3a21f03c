using UnityEngine;
using Cyvibex.Models.Results;

namespace Cyvibex.Controllers {
	/// <summary>
	/// On a background sprite of the navigation panel behind the thumbnails: the answer stars of the task it stands for,
	/// filled by the task's saved result.
	/// </summary>
	public class ThumbBackGrdHelper: CyvibexController {

		private		AnswerItems			answerItems;
		private		Models.Tasks.Task	shownTask;
		private		int					itemSelectedCountPrev		= -1;

		/// <summary>
		/// Made on first use. The size comes from the sliced sprite, or the screen width by 20% of
		/// its height. Stars are 60% as wide and sit near the bottom.
		/// </summary>
		private AnswerItems				GetAnswerItems				() {
			if(answerItems == null) {
				tk2dSlicedSprite spr	= GetComponent<tk2dSlicedSprite>();
				Vector2 size			= spr != null ? spr.dimensions : new Vector2(ScreenWidth, ScreenHeight * .2f);
				Vector2 itemsSize		= new Vector2(size.x * .6f, padding * 5f);
				answerItems				= AnswerItems.CreateNewObj(transform, itemsSize, new Vector3(0f, -size.y / 2f + itemsSize.y, -1f), true);
			}
			return answerItems;
		}

		/// <summary> One background for each thumb: its task stays, the stars are made once and then filled. </summary>
		public void						RefreshAnwrItemsSelected	(bool isDone, Models.Tasks.Task task) {
			if(task == null) {
				SetActiveAnswersObj		(false);
				return;
			}
			if(shownTask != task) {
				shownTask				= task;
				GetAnswerItems().SetAnswerCount(task.AnswerStarsCount);
				// -1 makes the new task's stars draw even when the count is the same.
				itemSelectedCountPrev	= -1;
			}
			FillStars					(isDone, task);
		}

		/// <summary> One background for all thumbs: the stars are made again for each task shown. </summary>
		public void						RefreshAnwrItemsSelected1	(bool isDone, Models.Tasks.Task task) {
			shownTask					= null;
			RefreshAnwrItemsSelected	(isDone, task);
		}

		public void						SetActiveAnswersObj			(bool value) {
			if(answerItems != null) {
				// Stays hidden until a task has been shown.
				answerItems.gameObject.SetActive(value && shownTask != null);
			}
		}

		private void					FillStars					(bool isDone, Models.Tasks.Task task) {
			int itemSelectedCount		= 0;
			TaskResult taskResult		= LessonResult.GetTaskResult(task);
			if(task.AnswerStarsCount > 0 && taskResult != null) {
				itemSelectedCount		= taskResult.selectedThumbStarsCount;
			}
			// Redrawn only when the count changed, or always when isDone. Drawing shows the stars
			// again after SetActiveAnswersObj(false).
			if(itemSelectedCount != itemSelectedCountPrev || isDone) {
				itemSelectedCountPrev	= itemSelectedCount;
				answerItems.gameObject.SetActive(true);
				answerItems.SetAnswerSelected(itemSelectedCount, task.minAnswerCount, isDone);
			}
		}
	}
}
