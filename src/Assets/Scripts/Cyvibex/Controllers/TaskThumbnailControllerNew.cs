/*
 * Newer thumbnail variant built on SunSprite. Its hook adds a replay/lock button in the corner,
 * for task thumbnails only. For tasks worth points it also adds a round star badge showing the
 * point value. SetStatus stores the status in currentStatus, which GetStatus returns, and restyles
 * the background, badge and button. The button opens the replay dialog unless the stored status is
 * Locked. The color and darken hooks are empty here.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Handlers;
using DG.Tweening;

namespace Cyvibex.Controllers {
	public class TaskThumbnailControllerNew: TaskThumbnailControllerBase {

		protected	SunSprite			baseSprite;
		protected	SunSprite			scoreBack;
		protected	SunSprite			scoreStar;
		protected	ISunText			scoreVal;
		private		ButtonS_UI			statusBtnScript;

		
		/// <summary>
		/// Left empty, so the base refresh loop's activation calls have no effect on this variant.
		/// </summary>
		protected	override void		SetActiveObjs					(bool value) {
		}

		protected override void		SetExtenObjs					() {
			
			baseSprite												= base.GetComponent<SunSprite>();

			Vector2						baseSpriteSize				= baseSprite.Size;

			if(!isFirstScreenThumbnail && !isResultThumbnail) {
				// The button sits at the right edge inset by padding, 5% of the height below the
				// top.
				var shiftV= new Vector3(baseSpriteSize.x/2f - CyvibexController.padding, -baseSpriteSize.y * .05f, -1f);
				statusBtnScript		= ButtonS_UI.CreateButtonS(baseSprite.transform, shiftV, ButtonTypes.Replay, new Vector2(50, 50), ButtonColors.Blue);
				statusBtnScript.SubscribeOnButtonClick((string _)=>OnReplayClick());
				statusBtnScript.ButtonSprite.color	= ColorUtils.cyvibexColors[CyvibexColors.Brown];
			}

			// The badge appears only when a task was assigned before initialization, as Initialize
			// does, and the task has positive points.
			if(task != null && task.points > 0) {

				Vector2					scvSize				= new Vector2(50f, 50f);

				scoreBack			= SunSprite.CreateSpriteFromCollection("IndBack", baseSprite.transform, scvSize, "ButtonIconCollection", "circleR40", false, false, 0f, 1.0f, TaskUtils.Anchor.MiddleCenter, false);
				scoreBack.Color		= baseSprite.Color;
				// The badge is placed in the bottom-left corner, inset by half the padding from
				// both edges.
				scoreBack.transform.localPosition	= new Vector3((-baseSpriteSize.x + scvSize.x + CyvibexController.padding)/2f, -baseSpriteSize.y + (scvSize.y + CyvibexController.padding)/2f , -.1f);

				scoreStar			= SunSprite.CreateSpriteFromCollection("IndStar", scoreBack.transform, scvSize * .7f, "ButtonIconCollection", "starIcon", false, false, 0f, 1.0f, TaskUtils.Anchor.MiddleCenter, false);
				scoreStar.Color		= ColorUtils.cyvibexColors[CyvibexColors.TaskUncovered];
				scoreStar.transform.localPosition	= new Vector3(-1, 1, -.1f);

				scoreVal			= UTextCreate.CreateUiTextGO(scoreStar.gameObject, "ScoreValue");
				scoreVal.alignment	= TextAnchor.MiddleCenter;
				scoreVal.FontSize	(20f);
				scoreVal.color		= ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
				scoreVal.transf.localPosition	= new Vector3(0, -2, -.1f);
				// The value text is tilted 6.5 degrees to sit on the star.
				scoreVal.transf.localEulerAngles					= new Vector3(0, 0, 6.5f);
				scoreVal.text		= task.points.ToString();
			}
		}

		private void				OnReplayClick					() {
			// Uses the status last passed to SetStatus, so a thumbnail never given a status keeps
			// the enum default, Locked.
			if(currentStatus != DoneStatus.Locked) {
				_LessonNavigation.ShowReplayDialog(this.taskIdx);
			}
		}

		public override void		SetColorEffect					(Color color) {
		}

		public	override void		SetDarkenedEffect				(bool enable) {
		}

		public 	override void		SetStatus						(DoneStatus doneStatus) {

			currentStatus						= doneStatus;

			// Done switches to the thumbBackGrd_y2 background and a yellow star. Any other status
			// restores the default look. First-screen thumbnails keep their own background.
			if(backGrdSpr != null && !isFirstScreenThumbnail) {
				if(doneStatus == DoneStatus.Done) {
					backGrdSpr.SetSprite("thumbBackGrd_y2");
					if(scoreStar != null) {
						scoreStar.Color			= ColorUtils.cyvibexColors[CyvibexColors.Yellow];
					}
					if(scoreVal != null) {
						scoreVal.color			= ColorUtils.cyvibexColors[AppConfig.flavor == AppConfig.Flavor.God4Kids ? CyvibexColors.BlueFeint : CyvibexColors.ThumbSelectedBorder];
					}
				} else {
					backGrdSpr.SetSprite("thumbBackGrd2");
					if(scoreStar != null) {
						scoreStar.Color			= ColorUtils.cyvibexColors[CyvibexColors.TaskUncovered];
					}
					if(scoreVal != null) {
						scoreVal.color			= baseSprite.Color;
					}
				}
			}

			// Result and first-screen thumbnails have no button, so only the background and badge
			// change.
			if(statusBtnScript == null) {
				return;
			}

			// Locked shows a gray lock button and a grayscale icon. Open also grayscales the icon
			// but hides the button.
			if(doneStatus == DoneStatus.Locked) {

				statusBtnScript.gameObject.SetActive(true);
				
				statusBtnScript.FadeButtonColor(ButtonColors.Gray, .1f);
				statusBtnScript.ButtonType					= ButtonTypes.Lock2;

				SetGrayScale(true);
			} else if(doneStatus == DoneStatus.Done) {

				statusBtnScript.gameObject.SetActive(true);
				
				statusBtnScript.ButtonSprite.color			= ColorUtils.cyvibexColors[CyvibexColors.Brown];
				statusBtnScript.ButtonType					= ButtonTypes.Replay;

				SetGrayScale(false);
			} else if(doneStatus == DoneStatus.Open) {

				statusBtnScript.gameObject.SetActive(false);
				
				SetGrayScale(true);
			} else if(doneStatus == DoneStatus.Viewed) {

				statusBtnScript.gameObject.SetActive(false);
				
				SetGrayScale(false);
			}

			// Keeps the badge background matched to the border color.
			if(scoreBack != null) {
				scoreBack.Color			= baseSprite.Color;
			}
		}

		public override DoneStatus		GetStatus						() {

			return currentStatus;
		}


		public 	override void		LockEffect						() {

			if(statusBtnScript != null) {
				// Finishing earlier tweens first prevents stacked shakes from leaving the button
				// rotated.
				statusBtnScript.transform.DOComplete					();
				statusBtnScript.transform.DOShakeRotation				(.4f, new Vector3(0, 0, 110f), 60, 90);
			}
		}

		public	override void		EffectOnCurrentSelect			(bool enable) {
			
			if(baseSprite != null) {
				// The selected thumbnail is marked only by its border color, which the badge
				// follows.
				baseSprite.Color			= enable ? ColorUtils.cyvibexColors[CyvibexColors.ThumbSelectedBorder] : ColorUtils.cyvibexColors[CyvibexColors.ThumbBorder];
			}
			if(scoreBack != null) {
				scoreBack.Color			= baseSprite.Color;
			}
		}
	}
}
