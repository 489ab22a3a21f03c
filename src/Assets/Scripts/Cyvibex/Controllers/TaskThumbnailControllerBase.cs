/*
 * Shared base for lesson task thumbnails. An Initialize variant records the size and mode (task,
 * result or first screen). It then builds a background and a Resources icon, and loads a rounded
 * remote icon when the task has a thumbnailPath. It also adds a localized title strip and optional
 * answer-star items. Subclasses plug in through virtual hooks that are empty here. The static
 * RefreshAllThumbnailsStatus derives each task's status from saved results and the previous task.
 * It pushes that status to the controller one slot further along, then sets the first and last
 * controllers separately.
 */
using System;
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.TaskScripts.Common;
using System.Threading.Tasks;
using UnityEngine.UI;
using Cyvibex.Models.Results;
using Cyvibex.Common;
using Cyvibex.IO;




namespace Cyvibex.Controllers {
	public class TaskThumbnailControllerBase: CyvibexController {

		/// <summary>
		/// Declared order is Locked, Open, Viewed, Done.
		/// </summary>
		public	enum					DoneStatus					{ Locked, Open, Viewed, Done}

		protected	bool				isResultThumbnail			= false;
		protected	bool				isFirstScreenThumbnail		= false;

		public		Vector2				dimensions					= new Vector2(); //width, height

		private		Vector2				iconDimensions				= new Vector2(); 
		protected	Transform			iconTrf;

		protected 	ISunText			titleTextMesh;

		public 		Models.Tasks.Task	task;
		/// <summary>
		/// Shared by all thumbnails and overwritten by every DoInitialize.
		/// RefreshAllThumbnailsStatus reads it, so at least one thumbnail must be initialized
		/// first.
		/// </summary>
		private static					Lesson _lesson;
		private AnswerItems					answerItems;
		public string						text;
		



		/// <summary>
		/// Assigned only after DoInitialize, so hooks that run during initialization still see the
		/// previous value.
		/// </summary>
		protected int						taskIdx;

		protected	tk2dSlicedSprite	backGrdSpr;
		protected	tk2dSlicedSprite	titleSpr;


		/// <summary>
		/// Sentinel meaning the resting Y has not yet been captured. The first ZoomOnSelect call
		/// records it.
		/// </summary>
		private		float				defPosY							= -77777f;

		private float					shiftY; //высчитываем и храним смещение иконки, чтобы она была не по центру, а над полосой с названием

		


		private int					itemSelectedCount				= 0;
		/// <summary>
		/// Starts at -1 so the first RefreshAnwrItemsSelected always pushes the selection, because
		/// counts are never negative.
		/// </summary>
		private int					itemSelectedCountPrev			= -1;

		public 		DoneStatus			currentStatus;



		public void 	Initialize		(Vector2 dimensions_, Models.Tasks.Task task_, bool isAnswerItems, int taskIdx) {
			dimensions					= dimensions_;
			task						= task_;
			// The task must be assigned before DoInitialize, because the title, icon alias and
			// answer stars read it.
			DoInitialize(isAnswerItems);
			this.taskIdx				= taskIdx;
		}

		public void 	InitializeAsResult	(Vector2 dimensions_, bool isAnswerItems, int taskIdx) {
			dimensions					= dimensions_;
			isResultThumbnail			= true;
			DoInitialize(isAnswerItems);
			this.taskIdx				= taskIdx;
		}

		public void 	InitializeAsFirstScreen	(Vector2 dimensions_, bool isAnswerItems, int taskIdx) {
			dimensions					= dimensions_;
			isFirstScreenThumbnail		= true;
			DoInitialize(isAnswerItems);
			this.taskIdx				= taskIdx;
		}


		/// <summary>
		/// Turning grayscale on sets the shader's _EffectAmount to 0.95, tints the icon and
		/// recolors the background warm gray. Turning it off resets only the icon material and
		/// leaves the background color as it is.
		/// </summary>
		public void 	SetGrayScale				(bool value) {
			if(iconTrf != null) {
				var mat	= iconTrf.GetComponent<MeshRenderer>().material;
				mat.SetFloat("_EffectAmount", value ? .95f: 0f);
				mat.SetColor("_Color", ColorUtils.HexToColor(value ? "FFF4E6": "FFFFFF"));
			}
			if(value) {
				gameObject.GetComponent<tk2dSlicedSprite>().color	= ColorUtils.cyvibexColors[CyvibexColors.WarmGray];
			}
		}

		private void 				DoInitialize				(bool isAnswerItems) {

			_lesson						= _LessonScene.lesson;

			// With no current lesson, nothing is built and the hooks are not called.
			if(_lesson == null) { return; }

			SetExtenObjs				();

			

			Vector2	slDimensions		= dimensions;

			var icoBaseImg		= (GameObject)Instantiate(Resources.Load("Prefabs/Collections/Icon1Collection"));

			backGrdSpr			= icoBaseImg.GetComponent<tk2dSlicedSprite>();
			backGrdSpr.SetSprite("thumbBackGrd2");
			// The background is 93% of the thumbnail, centered half the height below the origin,
			// so content hangs downward from the transform. For example, dimensions 200×160 give a
			// 186×148.8 background at y -80.
			backGrdSpr.dimensions		= slDimensions * .93f;
			backGrdSpr.anchor			= tk2dBaseSprite.Anchor.MiddleCenter;
			backGrdSpr.name				= "ThumbBackGrd";
			backGrdSpr.transform.SetParent	(transform);
			backGrdSpr.transform.localPosition	= new Vector3(0f, -dimensions.y / 2f, 2f);

			bool withShadeGradient	= true;
			if(isFirstScreenThumbnail) {
				backGrdSpr.SetSprite("thumbBackGrd_b2");
				
				withShadeGradient	= false;
			} else {

				// Inside this branch first-screen is false, so the alias is empty only for result
				// thumbnails. The Resources icon is shown immediately.
				var texture				= (Texture2D)Resources.Load(Storage.GetResourceFromPath(Storage.GetThumbnailResourcePath(isResultThumbnail || isFirstScreenThumbnail ? "": task.ThumbnailAlias, isResultThumbnail, isFirstScreenThumbnail)));
				if(texture				!= null) {
					CreateThumbnailIcon	(texture);
				}

				// Task thumbnails with a remote path fetch it asynchronously. The `this != null`
				// check uses Unity's destroyed-object comparison, so a thumbnail destroyed before
				// the texture arrives is skipped.
				if(!isResultThumbnail && !isFirstScreenThumbnail && !String.IsNullOrEmpty(task.thumbnailPath)) {
					Storage.GetTexture(task.thumbnailPath, (tex)=> {
						if(this != null && tex != null) {
							CreateThumbnailIcon		(tex, true);
						}
					});
				} else {
					// Without a remote icon the title strip sprite is hidden later.
					withShadeGradient	= false;
				}
			}
			
			SetTitle					(withShadeGradient);

			if(isAnswerItems) {
				CreateThumbnailAnswerItem	();
			}
		}

		public	void	CreateThumbnailIcon		(Texture2D texture, bool isRounded=false) {
			if(transform == null) {return;}

			Texture2D icoTexture;

			float textureW			= texture.width;
			float textureH			= texture.height;

			if(isRounded) {
				Vector2 dims		= dimensions * .92f;//section is round
				iconDimensions.x	= dims.x;
				iconDimensions.y	= dims.y;

				// Only readable textures can be cropped to the rounded size; others are used as
				// they are.
				if(texture.isReadable) {
					icoTexture		= TextureUtils.CropTexture(texture, dims);
				} else {
					icoTexture		= texture;
				}
			} else {

				icoTexture			= texture;

				// A square icon is half the thumbnail height, with its width scaled by the same
				// factor. A 300×150 texture in a 160-high thumbnail gives coefficient 80/150, so
				// an icon of 160×80.
				float dstH			= dimensions.y * .5f; //section is square

				float universalCoef	= dstH / textureH;
				iconDimensions.x	= textureW * universalCoef;
				iconDimensions.y	= dstH;
			}

			shiftY					= -dimensions.y * .1f; //смещаем иконку вниз на 10% чтобы не выходило за границы серой полосы с названием

			float icon2zPosShift	= 1f;
			float icon2zSignShift	= .3f;
			// The first call creates the quad. Later calls pass the existing game object to
			// TaskUtils, so the remote texture replaces the local one in place. A non-rounded icon
			// keeps its old position.
			if(iconTrf == null) {

				GameObject icon	= isRounded ? TaskUtils.CreateSpriteQuadRounded(icoTexture, iconDimensions, null, "Sprites/GrayScale", icon2zSignShift): TaskUtils.CreateSpriteQuad(icoTexture, iconDimensions, null, "Sprites/GrayScale");

				icon.name				= "Icon";
				icon.transform.parent	= transform;

				if(isRounded) {
					icon.transform.localPosition	= new Vector3(0f, -dimensions.y / 2f, icon2zPosShift);
				} else {
					icon.transform.localPosition	= new Vector3(0f, -dimensions.y / 2f + shiftY, icon2zPosShift);
				}
				iconTrf			= icon.transform;
			} else {

				if(isRounded) {
					TaskUtils.CreateSpriteQuadRounded(icoTexture, iconDimensions, iconTrf.gameObject, "Sprites/GrayScale", icon2zSignShift);
				} else {
					TaskUtils.CreateSpriteQuad(icoTexture, iconDimensions, iconTrf.gameObject, "Sprites/GrayScale");
				}

				if(isRounded) {
					iconTrf.localPosition			= new Vector3(0f, -dimensions.y / 2f, icon2zPosShift);
				}
			}

			// Called after the quad is built or rebuilt, so the icon starts with grayscale off.
			SetGrayScale(false);
		}


		private void				SetTitle					(bool withShadeGradient=true) {

			
				//внизу текст-заголовок-------------------
				titleTextMesh					= UTextCreate.CreateUiTextGO(gameObject, "Text");
				titleTextMesh.alignByGeometry	= false;

				// The key is "tn_result" or "tn_first_screen" for those modes. Otherwise it is the
				// task's thumbnailTitle, or ThumbnailAlias when that is empty. The chosen key is
				// then localized.
				string title					= Localization.Translate(isResultThumbnail ? "tn_result": isFirstScreenThumbnail ? "tn_first_screen": String.IsNullOrEmpty(task.thumbnailTitle) ? task.ThumbnailAlias: task.thumbnailTitle);
				string[] titleWords				= title.Split(' ');
				// Any word longer than nine characters sets character spacing to zero so it fits
				// the strip.
				foreach(string word in titleWords) {
					if(word.Length > 9) {
						titleTextMesh.characterSpacing	= 0f;
						break;
					}
				}

			{

				tk2dSlicedSprite tsubSpr		= null;

				tsubSpr			= ((GameObject)Instantiate(Resources.Load("Prefabs/Collections/Icon1Collection"))).GetComponent<tk2dSlicedSprite>();
				tsubSpr.SetSprite("titleSpr");
				tsubSpr.SetBorder(.5f, 0f, .5f, 0f);
				// The strip is 90% of the width and 25% of the height, and sits just below the top
				// edge, offset by 0.5% of the height.
				tsubSpr.dimensions		= new Vector2(dimensions.x * .9f, dimensions.y * .25f);
				tsubSpr.anchor			= tk2dBaseSprite.Anchor.MiddleCenter;
				tsubSpr.name			= "TitleSpr";
				tsubSpr.transform.SetParent(transform);
				tsubSpr.transform.localPosition	= new Vector3(0f, -tsubSpr.dimensions.y / 2f - dimensions.y * .005f, .5f);
				{
					float fSplTextH				= tsubSpr != null ? tsubSpr.dimensions.y : (dimensions.y - iconDimensions.y)/2f - padding + Mathf.Abs(shiftY);
					// The text box is 81% of the thumbnail width and as tall as the strip.
					titleTextMesh.TextContainerSize= new Vector2(dimensions.x  * .81f, fSplTextH);
					titleTextMesh.FontSize		(30f, 10f);
					titleTextMesh.transf.localPosition	= new Vector3(-padding/6f, -fSplTextH/2f - padding, -1f);
					titleTextMesh.lineSpacing		= defaultFontLineSpacing * .8f;
					titleTextMesh.color				= ColorUtils.cyvibexColors[CyvibexColors.TextInverse];
					titleTextMesh.text				= title;

					text = title;
					// Hiding the strip leaves the title text visible.
					if(!withShadeGradient && tsubSpr != null) { tsubSpr.gameObject.SetActive(false); };
				}//внизу текст-заголовок---окончание---------
			}
		}

		protected void			SetTitleGray						(bool value) {
			if(titleTextMesh != null) {
				titleTextMesh.color				= value ? ColorUtils.cyvibexColors[CyvibexColors.TextInverse]: new Color(.75f, .75f, .75f, 1f);
			}
		}

		public virtual void		SetItem						(Vector2 sizeImg, bool isVisible=true) {

		}

		protected virtual void		SetActiveObjs				(bool value) {
			
		}

		protected virtual void	SetExtenObjs				() {

		}

		public virtual void		SetColorEffect				(Color color) {
			
		}

		public virtual void		LockEffect					() {
			
		}

		public virtual void		SetDarkenedEffect			(bool enable) {
			
		}
		public virtual void		EffectOnCurrentSelect		(bool enable) {
			
		}

		public void				ZoomOnSelect				(float value) {

			var newPos									= this.transform.localPosition;

			// Capturing the resting Y only once keeps repeated calls from compounding the offset.
			if(defPosY == -77777f) {
				defPosY									= newPos.y;
			}

			value										= Mathf.Clamp01(value);

			this.transform.localScale					= Vector3.one * (1f + value);

			// For example, a value of 0.5 with a height of 160 scales to 1.5× and lifts the
			// thumbnail by 80 above its resting Y.
			newPos.y									= defPosY + dimensions.y * value;

			this.transform.localPosition				= newPos;
		}

		public 		void			SetAnswerCorrect			(int correctAnswerCount) {

			if(AnswerItems != null) {
				answerItems.SetAnswerSelected(correctAnswerCount, -1, true);
			}
		}

		private		void			CreateThumbnailAnswerItem	() {
			
			int minAnswerCount		= 1;
			Vector2 dims_			= new Vector2(dimensions.x * .95f, padding * 3.5f); //ширина ячеек и отступы горизонтальные (слева и справа)

			if(minAnswerCount != 0 && answerItems == null) {
				// Answer items sit directly below the thumbnail, centered on their own height.
				float itemY			= -dimensions.y - dims_.y / 2f;

				answerItems	= AnswerItems.CreateNewObj(this.transform, dims_, new Vector3(0f, itemY, -padding/5f));

				if(task != null) {
					int correctAnswerCount = task.AnswerStarsCount;

					answerItems.SetAnswerCount(correctAnswerCount);
				}
			}
		}

		/// <summary>
		/// The selected-star count comes from the saved task result, and only for tasks with
		/// AnswerStarsCount above zero. The answer items are updated only when the count changed or
		/// isDone is true.
		/// </summary>
		public void				RefreshAnwrItemsSelected	(bool isDone) {

			itemSelectedCount							= 0;
			Cyvibex.Models.Results.TaskResult taskResult		= null;

			if(task != null) {

				taskResult								= Cyvibex.Models.Results.LessonResult.GetTaskResult(task);
				if(task.AnswerStarsCount > 0 && taskResult != null) {
					itemSelectedCount						= taskResult.selectedThumbStarsCount;
				}
			}

			if(itemSelectedCount != itemSelectedCountPrev || isDone) {

				itemSelectedCountPrev				= itemSelectedCount;
				
				if(answerItems != null) {
					answerItems.SetAnswerSelected(itemSelectedCount, task.minAnswerCount, isDone);
				}

			}
		}

		public AnswerItems			AnswerItems	{
			get {
				return answerItems;
			}
		}

		public virtual void			SetStatus		(DoneStatus doneStatus) {

		}

		public virtual DoneStatus	GetStatus		() {
			
			return DoneStatus.Locked;
		}

		public static void			RefreshAllThumbnailsStatus	(TaskThumbnailControllerBase[] thumbnailsControllers) {

			// Declared outside the loop, so a branch that assigns nothing keeps the previous
			// task's status, or Viewed on the first pass.
			DoneStatus paramStatus		= DoneStatus.Viewed;

			var result					= LessonResult.currentLessonResult; //parts results

			int[] tmList				= _LessonNavigation.GetTasksListForThumnails();

			for(int i=0; i<tmList.Length; i++) {

				Models.Tasks.Task task	= _lesson.GetTaskByIndex(tmList[i]);

				// With no lesson result at all, the first task is Viewed or Open and every later
				// one is Locked.
				if(result					!= null) {

					TaskResult taskResult	= LessonResult.GetTaskResult(task);

					if(taskResult				!= null) {
						// Tasks that have a result are Done or Viewed. Tasks without one open only
						// when the previous listed task has a positive saved status.
						if(task.HasResult) {
							if(taskResult.IsDone()) {
								paramStatus		= DoneStatus.Done;
							} else {
								paramStatus		= DoneStatus.Viewed;
							}
						} else if (tmList[i] > 0 && i > 0) {
							TaskResult prevTaskRest	= LessonResult.GetTaskResult(_lesson.GetTaskByIndex(tmList[i-1]));
							if(prevTaskRest != null && prevTaskRest.status > 0) {
								paramStatus		= DoneStatus.Open;
							} else {
								paramStatus		= DoneStatus.Locked;
							}
						}

					} else {
						// No saved result for this task. The first task is always reachable; later
						// ones depend on the previous task's saved status.
						if(i == 0) {
							if(task.HasResult) {
								paramStatus		= DoneStatus.Viewed;
							} else {
								paramStatus		= DoneStatus.Open;
							}
						} else {
							TaskResult prevTaskRest	= LessonResult.GetTaskResult(_lesson.GetTaskByIndex(tmList[i-1]));
							if(task.HasResult) {
								if(prevTaskRest != null && prevTaskRest.status > 0) {
									paramStatus		= DoneStatus.Viewed;
								} else {
									paramStatus		= DoneStatus.Locked;
								}
							} else {
								if(prevTaskRest != null && prevTaskRest.status > 0) {
									paramStatus		= DoneStatus.Open;
								} else {
									paramStatus		= DoneStatus.Locked;
								}
							}
						}
					}

				} else {

					if(i == 0) {
						if(task.HasResult) {
							paramStatus		= DoneStatus.Viewed;
						} else {
							paramStatus		= DoneStatus.Open;
						}
					} else {
						paramStatus		= DoneStatus.Locked;
					}
				}


				int ti					= i + 1; //смещение на 1, так как первая иконка - иконка подсказки


				// A locked task is shown as Viewed when the previous task's controller already
				// reports Done. The length check keeps ti inside the array.
				if(i > 0 && paramStatus == DoneStatus.Locked) {

					if(i < thumbnailsControllers.Length - 1) {
						if(thumbnailsControllers[ti - 1].GetStatus() 		== DoneStatus.Done) {
							paramStatus									= DoneStatus.Viewed;
						}
					} else {
						Debug.LogWarning("Out of range. Thumbnail area length: " + thumbnailsControllers.Length + ", i: " + i + ".");
					}
				}



				if(ti < thumbnailsControllers.Length) { 
				
					AnswerItems answerItems	= thumbnailsControllers[ti].AnswerItems;
					
					// Locked and unlocked tasks pass opposite DoFade values to their answer items.
					if(paramStatus == DoneStatus.Locked) {
						if(answerItems != null) {
							answerItems.DoFade(1);
						}
					} else {
						if(answerItems != null) {
							answerItems.DoFade(0);
						}
					}
					

					if(paramStatus == DoneStatus.Open) { //если доступно (open) - показать как просмотренное
						thumbnailsControllers[ti].SetStatus	(DoneStatus.Viewed);
						thumbnailsControllers[ti].SetActiveObjs(false);
					} else {
						// Objects are activated before SetStatus so the subclass styling applies
						// to visible children.
						thumbnailsControllers[ti].SetActiveObjs(true);
						thumbnailsControllers[ti].SetStatus(paramStatus);
					}
					// The stars are shown as final when the task is Done or is flagged as always
					// correct.
					thumbnailsControllers[ti].RefreshAnwrItemsSelected(paramStatus == DoneStatus.Done || task.isAnswersItemAlwaysCorrect);
				}
			}
			thumbnailsControllers[0].SetStatus						(DoneStatus.Done); //иконка подсказки - сдана
			
			// The last controller is set after the loop and overrides whatever the loop gave it.
			// It is Done only when the whole lesson result is done.
			if(result != null && result.isDone) {
				thumbnailsControllers[thumbnailsControllers.Length-1].SetStatus(DoneStatus.Done);
			} else {
				thumbnailsControllers[thumbnailsControllers.Length-1].SetStatus(DoneStatus.Viewed);
			}
		}
	}
}
