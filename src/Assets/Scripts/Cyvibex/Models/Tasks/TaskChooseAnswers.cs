/*
 * Parses a choose-answers task from the lesson JSON and offers helpers over its answers.
 * UpdateFromJson reads additional_data first, then the data section. It settles the view from the
 * scene type, then the view string, then the chat flag. It builds the Answer array, and for music
 * and story scenes it copies each answer into musicAddonDataset and into the ShopScene media
 * lists. It ends by clamping the correct-answer limits and calling SetAnswType, which derives the
 * answer type, minimum answer count and star count, so the other methods expect UpdateFromJson to
 * have run.
 */
using Cyvibex.Models;
using Cyvibex.Models.TaskParts;
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    public class TaskChooseAnswers : TaskWithResult
    {
        public enum Choice
        {
            Single,
            Multiple
        }

        /// <summary>
        /// Set from additional_data.type for scene views and then from data.view; a scene view
        /// keeps isAdditionalView true, so the images, bubble and default cases do not replace it.
        /// </summary>
        public enum View
        {
            Default,
            AudioStory,
            Bubble,
            Chat,
            Carousel,
            Drop,
            Images,
            ImagePairs,
            Music,
            Opposites,
            PositionedButtons,
            Shop,
            Snake,
            Sort,
            Toggle,
            UserInfo,
            Video
        }
        
        public enum ItemType
        {
            Circle,
            Rect,
            Square
        }

        public bool onlyTextInAnswers;
        
        public string text;
        public string bubbleText;
        /// <summary>
        /// Read from bubble.overlaps_by for the images and bubble views, and from overlap_scale for
        /// the drop view.
        /// </summary>
        public float itemOverlaps;
        public string bubblePosition;
        public string textBefore;
        public string textAfter;

        public Answer[] answers;
        public bool shuffleAnswers;
        /// <summary>
        /// The initial 2 is overwritten by data.answers_to_show whenever the data section is
        /// present, because that key is read without a presence check.
        /// </summary>
        public int answersToShow = 2;
        /// <summary>
        /// Stays -1 unless data.easy_mode_up_to_level is present.
        /// </summary>
        public int easyModeLevelUpTo = -1;
        public int handAnswerTarget = -1;

        public Choice choice;
        /// <summary>
        /// Clamped to 0..answers.Length at the end of UpdateFromJson, then compared with the answer
        /// count in SetAnswType.
        /// </summary>
        public int minCorrectAnswers;
        public int maxCorrectAnswers;

        public View view;
        public int imageMode; // object size in image dependency
        public ItemType itemType;
        public bool isFillShape;

        /// <summary>
        /// Turned on by an additional_data.carousel3d block or by the carousel_3d view; the c3d
        /// fields below come from additional_data first and are replaced from data when
        /// carousel3d_height is positive.
        /// </summary>
        public bool isCarousel3d;
        public bool keepAnswersOnDone;
        public float c3dHeight;
        public int c3dRadiuseV;
        public int c3dRadiuseH;
        public int c3dposYPc; // position parcents
        public int c3dImageHeight;


        public string[] tracksPath;
        /// <summary>
        /// True after parsing only if every parsed answer has isCorrect, which includes an empty
        /// answers array.
        /// </summary>
        public bool allAnswersCorrect;
        /// <summary>
        /// Set when additional_data picks a scene view (audio story, music, video, shop, user info
        /// or snake).
        /// </summary>
        public bool isAdditionalView;
        public bool isAnswersInTitle = true;
        public bool checkMarkDisable;
        public bool isCustomized;
        public bool sharedAnswersBackground = true;

        /// <summary>
        /// Filled only for the toggle view, from semicolon lists whose texts and colors are matched
        /// by position.
        /// </summary>
        public ToggleControlData toggleControlData;
        // snake
        public bool allowSharingAndSaving;
        /// <summary>
        /// Taken from additional_data.geometry without limits, or from data geometry_width and
        /// geometry_height clamped to 6..15 when data.view is snake.
        /// </summary>
        public int colNum;
        public int rowNum;
        public string alphabet;

        /// <summary>
        /// Maps the final viewStr to a thumbnail name; carousel and carousel_3d share one, and any
        /// unlisted value such as chat, clouds or drop falls back to tn_chooseanswers.
        /// </summary>
        public override string ThumbnailAlias
        {
            get
            {
                string preview = "tn_chooseanswers";
                if (!string.IsNullOrEmpty(viewStr))
                {
                    switch (viewStr)
                    {
                        case "carousel_3d":
                        case "carousel": preview = "tn_carousel"; break;
                        case "default": preview = "tn_chooseanswers_basic"; break;
                        case "opposites": preview = "tn_opposites"; break;
                        case "positioned_buttons": preview = "tn_positioned"; break;
                        case "sort": preview = "tn_sort"; break;
                        case "image_pairs": preview = "tn_chooseanswers_pairs"; break;
                        case "snake": preview = "tn_snake"; break;
                        case "toggle": preview = "tn_chooseanswers"; break;
                    }
                }

                return preview;
            }
        }

        /// <summary>
        /// Counts the correct answers first so the array has the exact size, then copies their id
        /// values in answer order; ids 4, 7, 9 with 7 and 9 correct give [7, 9]. Returns null, not
        /// an empty array, when no answer is correct.
        /// </summary>
        public int[] GetCorrectAnswerIds()
        {
            var correctCount = 0;
            for (int i = 0; i < answers.Length; i++)
            {
                if (answers[i].isCorrect)
                {
                    correctCount++;
                }
            }
			if (correctCount > 0)
            {
                var correctList = new int[correctCount];
                correctCount = 0;
                for (int i = 0; i < answers.Length; i++)
                {
                    if (answers[i].isCorrect)
                    {
                        correctList[correctCount] = answers[i].id;
                        correctCount++;
                    }
                }

                return correctList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the position in answers of the first answer marked preferred, or -1 when there
        /// is none; unlike GetCorrectAnswerIds it yields an index rather than Answer.id.
        /// </summary>
        public int GetPreferredAnswerId()
        {
            for (int i = 0; i < answers.Length; i++)
            {
                if(answers[i].isPreferred)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Per-answer media record for music and story scenes; UpdateFromJson fills it from answer
        /// fields, and the MusicSceneDataset setter maps entries back into answers.
        /// </summary>
        public struct MusicAddonData
        {
            public string author;
            public string title;
            public string imagePath;
            public string audioPath;
            public string videoPath;
        }

        private MusicAddonData[] musicAddonDataset;
        /// <summary>
        /// Assigning a non-empty array appends one new Answer per entry after the existing answers.
        /// audioPath becomes the sound path and sets isDefaultAudio when empty. videoPath becomes
        /// the video url, imagePath the single image, author the text, and title the single image
        /// text. With 3 answers and 2 entries, answers grows to 5, with the entries at indices 3
        /// and 4. Null or empty input changes nothing.
        /// </summary>
        public MusicAddonData[] MusicSceneDataset
        {
            get { return musicAddonDataset; }
            set
            {
                if (value != null && value.Length > 0)
                {
                    // A null answers array counts as zero, so the result then holds only the new
                    // entries.
                    int origAnswCount = answers?.Length ?? 0;
                    Answer[] tempAnswers = new Answer[origAnswCount+value.Length];   
                    int tempAnswersCounter = 0;
                    for (int i = 0; i < tempAnswers.Length; i++)
                    {
                        // Save orig answers
                        if (i < origAnswCount)
                        {
                            tempAnswers[i] = answers[i];
                        }
                        // Fill scene-api answers
                        else
                        {
                            tempAnswers[i] = new Answer();
                            tempAnswers[i].imageSoundPath = value[tempAnswersCounter].audioPath;
                            tempAnswers[i].isDefaultAudio = string.IsNullOrEmpty(value[tempAnswersCounter].audioPath);
                            tempAnswers[i].imageVideoUrl = value[tempAnswersCounter].videoPath;
                            tempAnswers[i].imagePaths = new string[1] { value[tempAnswersCounter].imagePath };
                            tempAnswers[i].text = value[tempAnswersCounter].author;
                            tempAnswers[i].imageTexts = new string[1] { value[tempAnswersCounter].title };
                            tempAnswersCounter++;
                        }
                    }
                    // Our new mixed answers
                    answers = tempAnswers;
                }
            }
        }

        public struct ToggleControlData
        {
            public string[] texts;
            public Color[] colors;
        }

		/// <summary>
		/// If the data section or data.answers is missing, parsing stops with a warning before the
		/// answers, the limit clamping and SetAnswType, so those keep their earlier values.
		/// </summary>
		public override void UpdateFromJson(JSONNode obj)
		{
			base.UpdateFromJson(obj);

            // Reset before parsing, so a missing or unknown answer_shape ends as Circle;
            // image_pairs later forces Square.
            itemType = ItemType.Circle;

            var additional_data = obj["additional_data"];
            if (additional_data != null)
            {
                imageMode = additional_data["image_mode"].AsInt;
                checkMarkDisable = additional_data["check_mark_disable"].AsBool;
                isCustomized = additional_data["is_customized"].AsBool;

                var carousel3d = additional_data["carousel3d"];
                // A present, non-null carousel3d object turns on the 3D carousel even when
                // data.view names another view.
                if (carousel3d != null && !carousel3d.IsNull)
                {
                    isCarousel3d = true;
                    c3dHeight = carousel3d["height"].AsFloat;
                    c3dposYPc = carousel3d["position_y"].AsInt;

                    c3dRadiuseH = carousel3d["radius_h"].AsInt;
                    c3dRadiuseV = carousel3d["radius_v"].AsInt;
                }
                
                var atype = additional_data["type"];
              if (atype != null && !atype.IsNull && atype.IsString)
              {
                    viewStr = atype.Value;
                  // Substring checks, so any type containing story_scene, music_scene or
                  // music_default matches, while shop_scene and user_info must match exactly;
                  // viewStr set here is replaced by data.view once the data section is read.
                  if (viewStr.IndexOf("story_scene") > -1)
                  {
                      view = View.AudioStory;
                      isAdditionalView = true;
                  }
                  else if (viewStr.IndexOf("music_scene") > -1 || viewStr.IndexOf("music_default")>-1)
                  {
                      view = View.Music;
                      isAdditionalView = true;
                  }
                  else if (viewStr.IndexOf("video_scene") > -1)
                  {
                      view = View.Video;
                      isAdditionalView = true;
                  }
                  else if (viewStr == "shop_scene")
                  {
                      view = View.Shop;
                      isAdditionalView = true;
                  }
                  else if (viewStr == "user_info")
                  {
                        view = View.UserInfo;
                        isAdditionalView = true;
                  }
              }

              var aview = additional_data["view"];
                // A snake view chosen here takes its geometry without clamping; a snake value in
                // data.view goes through the clamped branch instead.
                if (aview != null && !aview.IsNull && aview.IsString && aview.Value == "snake")
                {
                    view = View.Snake;
                    viewStr = "snake";
                    isAdditionalView = true;
                    
                    var geom = additional_data["geometry"];
                    if (geom != null)
                    {
                        // The cast truncates, so a height of 8.9 becomes 8 rows.
                        rowNum = (int)geom["height"].AsFloat;
                        colNum = (int)geom["width"].AsFloat;
                    }

                    var abc = additional_data["alphabet"];
                    if (abc != null && !abc.IsNull && abc.IsString)
                    {
                        alphabet = abc.Value;
                    }
                }
			}

 			var tData = obj["data"];
			if (tData == null || tData.IsNull)
			{
                Debug.LogWarning("No \"data\" section in JSON, quitting.");
				return;
			}

            var taskShape = tData["answer_shape"].Value;
            if (!string.IsNullOrEmpty(taskShape) && taskShape == "circle")
            {
                itemType = ItemType.Circle;
            }
            else if (!string.IsNullOrEmpty(taskShape) && taskShape == "rectangle")
            {
                itemType = ItemType.Rect;
            }
            else if (!string.IsNullOrEmpty(taskShape) && taskShape == "square")
            {
                itemType = ItemType.Square;
            }
            isFillShape = tData["fill_shape"].AsBool;

			answersToShow = tData["answers_to_show"].AsInt;

	        if (tData["easy_mode_up_to_level"] != null)
            {
                easyModeLevelUpTo = tData["easy_mode_up_to_level"].AsInt;
            }

            if (tData["answers_have_check_mark"] != null)
            {
                // Inverted from answers_have_check_mark and applied after additional_data, so this
                // key wins over check_mark_disable when both are present.
                checkMarkDisable = !tData["answers_have_check_mark"].AsBool;
            }
            if (tData["answers_in_title"] != null)
            {
                isAnswersInTitle = tData["answers_in_title"].AsBool;
            }
            if (tData["shared_answers_background"] != null)
            {
                sharedAnswersBackground = tData["shared_answers_background"].AsBool;
            }

            if (tData["shuffle_answers"] != null)
            {
               shuffleAnswers = tData["shuffle_answers"].AsBool;
            }
		   
			var answData = tData["answers"];
			if (answData == null || answData.IsNull)
			{
                Debug.LogWarning("No answers found, quitting.");
				return;
			}

			// Only the exact string single gives Single; anything else, including a missing key,
			// gives Multiple.
			choice = ("single" == tData["choice"].Value) ? Choice.Single : Choice.Multiple;
			minCorrectAnswers = tData["choice_options"]["min_correct_answers"].AsInt;
			maxCorrectAnswers = tData["choice_options"]["max_correct_answers"].AsInt;
			
			// Only the drop view uses this raster path, prefixing it with the lesson's raster
			// folder.
			var imagePath = tData["image"]["raster"].Value;

			viewStr = tData["view"].Value;
			// An empty view string falls back to default, which reaches the default case below.
			viewStr = (!string.IsNullOrEmpty(viewStr) ? viewStr : "default");
			string[] strsplit;
			switch (viewStr)
			{
				case "images":
				case "bubble":
					var bubbleData = tData["bubble"];
					bubbleText = bubbleData["text"].Value;
					itemOverlaps = bubbleData["overlaps_by"].AsFloat;
					bubblePosition = bubbleData["position"].Value;
					var tail = bubbleData["tail"];
					if (tail != null && !tail.IsNull)
					{
						tailTop = tail["top"].AsFloat;
						tailLeft = tail["left"].AsFloat;
						if (tail["orientation"].IsString)
						{
							tailOrient = tail["orientation"].Value;
						}
					}
					// Keeps a scene view chosen from additional_data; otherwise the bubble data is
					// shown in the Images view.
					if (!isAdditionalView) view = View.Images;
					break;
				
				case "sort":
					view = View.Sort;
					// Sort, drop, image_pairs and snake mark every answer item as correct.
					isAnswersItemAlwaysCorrect = true;
					break;
				
				case "positioned_buttons":
				case "advanced":
					view = View.PositionedButtons;
					break;
				
				case "carousel":
				case "clouds":
					var bubbleData2 = tData["bubble"];
					if (bubbleData2 != null && !bubbleData2.IsNull)
					{
						var txt = bubbleData2["text"];
						if (txt != null && !txt.IsNull)
						{
							bubbleText = txt.Value;
						}
						var tail2 = bubbleData2["tail"];
						if (tail2 != null && !tail2.IsNull)
						{
							tailTop = tail2["top"].AsFloat;
						}
					}
					view = View.Carousel;
					break;
				
				case "carousel_3d":
					isCarousel3d = true;
					view = View.Carousel;
					break;
				
				case "opposites":
					var textData = tData["bubble"];
					if (textData != null && !textData.IsNull)
					{
						var txt = textData["text"];
						if (txt != null && !txt.IsNull)
						{
							bubbleText = txt.Value;
						}
					}
					view = View.Opposites;
					break;
				
				case "drop":
					view = View.Drop;
					isAnswersItemAlwaysCorrect = true;
					if (!string.IsNullOrEmpty(imagePath))
					{
						this.imagePath = lesson.rasterImagesPath + imagePath;
					}
					itemOverlaps = tData["overlap_scale"].AsFloat;
					if (tData["keep_answers_on_done"] != null)
					{
						keepAnswersOnDone = tData["keep_answers_on_done"].AsBool;
					}
					break;
				
				case "image_pairs":
					view = View.ImagePairs;
					itemType = ItemType.Square;
					isFillShape = true;
					// 100 is clamped to answers.Length near the end, so with 6 answers min and max
					// both become 6, and for a multiple choice SetAnswType picks MultiOnlyCorrect
					// with 6 stars.
					minCorrectAnswers = 100;
					maxCorrectAnswers = 100;
					isAnswersItemAlwaysCorrect = true;
					pauseOnHintsPanel = true;
					break;
				
				case "toggle":
					view = View.Toggle;
					
					var tTexts = tData["toggle_texts"];
					if (tTexts != null && !tTexts.IsNull && tTexts.IsString)
					{
						var toggText = tTexts.Value;
						// StringSplitOptions.None keeps empty entries so each text stays at the
						// same position as its colour.
						toggleControlData.texts = toggText.Split(';', System.StringSplitOptions.None);
					}
					
					var tColors = tData["toggle_colors"];
					if (tColors != null && !tColors.IsNull && tColors.IsString)
					{
						strsplit = tColors.Value.Split(';', System.StringSplitOptions.None);

						toggleControlData.colors = new Color[strsplit.Length];
						for (var i = 0; i < strsplit.Length; i++)
						{
							// An empty entry gives new Color() with all channels zero, keeping the
							// array aligned with the texts.
							toggleControlData.colors[i] = (!string.IsNullOrEmpty(strsplit[i]) ? ColorUtils.HexToColor(strsplit[i], "") : new Color());
						}
					}
					break;
				
				case "snake":
					view = View.Snake;
					// Clamped to 6..15, so a height of 20 becomes 15 and 0 becomes 6.
					rowNum = Mathf.Clamp(tData["geometry_height"].AsInt, 6, 15);
					colNum = Mathf.Clamp(tData["geometry_width"].AsInt, 6, 15);
					
					var abc = tData["alphabet"];
					if (abc != null && !abc.IsNull && abc.IsString)
					{
						alphabet = abc.Value;
					}

					minAnswerCount = 100;
					maxCorrectAnswers = 0;
					isAnswersItemAlwaysCorrect = true;
					pauseOnHintsPanel = true;
					break;
				
				default:
					if (!isAdditionalView) view = View.Default;
					break;
			}

			// Chat overrides every view chosen above, but only while the global enableChat switch
			// is on.
			if (tData["chat"] != null && tData["chat"].AsBool &&
			    CyvibexController.enableChat)
			{
				viewStr = "chat";
				view = View.Chat;
			}
			
			if (isCarousel3d)
			{
				// Data values replace the additional_data ones only when carousel3d_height is
				// positive; a height of 0 keeps them.
				var loc_c3dHeight = tData["carousel3d_height"].AsFloat;
				if (loc_c3dHeight > 0)
				{
					c3dHeight = loc_c3dHeight;
					c3dposYPc = tData["carousel3d_pos_y"].AsInt;
					c3dRadiuseH = tData["carousel3d_radius_x"].AsInt;
					c3dRadiuseV = tData["carousel3d_radius_y"].AsInt;
				}
			}

			allAnswersCorrect = true;
			answers = new Answer[answData.AsArray.Count];
			AnswerStarsCount = answers.Length;

			if (view == View.Sort)
			{
				AnswerStarsCount = 1;
			}
			
			if (view == View.Toggle)
			{
				// Toggle needs every answer, so min and max equal the count; with more than one
				// answer and a multiple choice, SetAnswType picks MultiOnlyCorrect.
				minCorrectAnswers = maxCorrectAnswers = answers.Length;
			}

			bool isAudioScene = view == View.AudioStory;
			bool isMusicScene = view == View.Music;
			if (isAudioScene || isMusicScene)
			{
				// One record per answer, indexed like answers.
				musicAddonDataset = new MusicAddonData[answers.Length];
			}

			for (int i = 0; i < answData.AsArray.Count; i++)
			{
				// Each Answer parses itself from its JSON node, with this task passed in.
				answers[i] = new Answer(this, answData.AsArray[i]);
				if (!answers[i].isCorrect)
				{
					allAnswersCorrect = false;
				}

				// Music \ Audio UI
				if (isAudioScene || isMusicScene)
				{
					musicAddonDataset[i].audioPath = answers[i].imageSoundPath;
					if (answers[i].imagePaths!=null && answers[i].imagePaths.Length > 0)
					{
						musicAddonDataset[i].imagePath = answers[i].imagePaths[0];
					}
					musicAddonDataset[i].author = answers[i].text;
					if (answers[i].imageTexts != null && answers[i].imageTexts.Length>0)
					{ 
						musicAddonDataset[i].title = answers[i].imageTexts[0];
					}
					
					string musicPath = answers[i].imageSoundPath;
					if (!string.IsNullOrEmpty(musicPath))
					{
						// Remove all params after '?' in path
						int indexOfParam = musicPath.IndexOf("?");
						// Strips parameters, so a/b.mp3?v=2 becomes a/b.mp3 and the same file with
						// different parameters is listed once; a path starting with ? is left
						// whole.
						if (indexOfParam > 0)
						{
							musicPath = musicPath.Substring(0, indexOfParam);
						}
						// Music
						if (isMusicScene && !TaskScripts.ShopScene.MusicListNew.Contains(musicPath))
						{
							TaskScripts.ShopScene.MusicListNew.Add(musicPath);
						}
						// Story
						else if (isAudioScene && !TaskScripts.ShopScene.StoryListNew.Contains(musicPath))
						{
							TaskScripts.ShopScene.StoryListNew.Add(musicPath);
						}
					}
				}
			} // for-i in answData.AsArray

			// Music \ Audio UI
			if (view == View.AudioStory || view == View.Music)
			{
				// Update stories\music lists
				if (TaskScripts.ShopScene.UpdateMediaLists(false))
				{
					string mediaType = (view == View.AudioStory) ? "storyList" : "musicList";
					string listText = string.Empty;
					List<string> currMediaList = (view == View.AudioStory) ? TaskScripts.ShopScene.StoryListCurrent : TaskScripts.ShopScene.MusicListCurrent;
					foreach (var musicStr in currMediaList)
					{
						listText += $"{musicStr}\n";
					}
					Debug.Log($"Update {mediaType} form {this.title} - number of resources: {currMediaList.Count}\n{listText}");
				}
			}

			if (tData["text_before"] != null && !tData["text_before"].IsNull)
			{
				textBefore = tData["text_before"].Value;
			}

			if (tData["text_after"] != null && !tData["text_after"].IsNull)
			{
				textAfter = tData["text_after"].Value;
			}

			if (tData["text"] != null && !tData["text"].IsNull)
			{
				text = tData["text"].Value;
			}

			// Bounds the limits by the parsed answer count before SetAnswType compares them with
			// it; a max of 10 with 4 answers becomes 4.
			minCorrectAnswers = Mathf.Clamp(minCorrectAnswers, 0, answers.Length);
			maxCorrectAnswers = Mathf.Clamp(maxCorrectAnswers, 0, answers.Length);

			allowSharingAndSaving = tData["allow_sharing_and_saving"].AsBool;

			SetAnswType();
		}

		/// <summary>
		/// Derives answType, minAnswerCount and the star count. After the clamp, maxCorrectAnswers
		/// is at most answers.Length, so for a multiple choice one of the three branches always
		/// applies. The stars then replace the count set earlier in UpdateFromJson.
		/// </summary>
		private void SetAnswType()
		{
			var tmpStar = 0;
			if (choice == Choice.Multiple)
			{
				// Any answer may be correct and at most one is required: 4 answers with max 4 and
				// min 0 give 4 stars and a minAnswerCount of 0.
				if (answers.Length == maxCorrectAnswers && minCorrectAnswers <= 1)
				{
					tmpStar = answers.Length;
					answType = AnswType.MultiAnyCorrect;
					isAnswersItemAlwaysCorrect = true;
					minAnswerCount = minCorrectAnswers;
				}
				else if (answers.Length >= maxCorrectAnswers && maxCorrectAnswers == minCorrectAnswers)
				{
					tmpStar = maxCorrectAnswers;
					answType = AnswType.MultiOnlyCorrect;
					minAnswerCount = minCorrectAnswers;
				}
				else if (answers.Length >= maxCorrectAnswers && maxCorrectAnswers != minCorrectAnswers)
				{
					tmpStar = maxCorrectAnswers;
					answType = AnswType.MultyLimitCorrect;
					if (minCorrectAnswers <= 0) minCorrectAnswers = 1;
					minAnswerCount = minCorrectAnswers;
				}
			}
			else if (choice == Choice.Single)
			{
				// A single choice gives one star and leaves minAnswerCount as it was.
				answType = AnswType.Single;
				tmpStar = 1;
			}

			AnswerStarsCount = tmpStar;
		}

		/// <summary>
		/// Without language tags an answer is relevant unless the shop tag is allButThisLg, in
		/// which case it is not. With tags, it is relevant when they contain the current language,
		/// and the result is inverted under allButThisLg. Tags {en, de} with language gb are
		/// relevant normally and excluded under allButThisLg.
		/// </summary>
		public bool IsAnswRelevantByLang(int answIdx)
		{
			var isShopTagLang = shop_tag == "allButThisLg";
			// A gb setting is matched against en tags.
			var sett_lang = Settings.Language == "gb" ? "en" : Settings.Language;

			if (answers[answIdx].lgTags != null || isShopTagLang)
			{
				if (answers[answIdx].lgTags != null)
				{
					return isShopTagLang ? 
						!(answers[answIdx].lgTags.Contains(sett_lang)) : 
						answers[answIdx].lgTags.Contains(sett_lang);
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}
    }
}
