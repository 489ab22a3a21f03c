/*
 * Builds the task object for a choose-answers task by its view: two views instantiate prefabs, the
 * rest attach a script to an empty GameObject, and unmatched views use the default script. The
 * chat view first turns each answer into a ChooseItem with a background color and optional image.
 * Every view ends with the name "TaskChooseAnswers" and a base Init call that parents the object.
 */
using System;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;
using Cyvibex.Handlers;
using Cyvibex.Scenes;
using UnityEngine;

namespace Cyvibex.TaskBehaviours
{
	public class TaskChooseAnswersBehaviour : TaskBehaviour
	{
		protected override void Init()
		{
			TaskChooseAnswers tab = (TaskChooseAnswers) CurrentTask;
			
			if (tab.view == TaskChooseAnswers.View.PositionedButtons)
			{
				GameObject prefab = (GameObject) Resources.Load("Prefabs/Tasks/ChooseAnswers/TaskChooseAnswersPositionedButtons");
				// Placed at the origin here; base.Init still resets the local position after
				// parenting.
				taskObj = Instantiate(prefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			}
			else if (tab.view == TaskChooseAnswers.View.Images)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<TaskChooseAnswersImagesScript>();
			}
			else if (tab.view == TaskChooseAnswers.View.Carousel)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<TaskChooseAnswersCarouselScript>();
			}
			else if (tab.view == TaskChooseAnswers.View.Opposites)
			{
				GameObject prefab = (GameObject) Resources.Load("Prefabs/Tasks/ChooseAnswers/TaskChooseAnswersOpposites");
				taskObj = Instantiate(prefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			}
			else if (tab.view == TaskChooseAnswers.View.Sort)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<TaskSortScript>();
			} 
			else if (tab.view == TaskChooseAnswers.View.Music || tab.view == TaskChooseAnswers.View.AudioStory)
			{
				// Music and AudioStory share one scene component.
				taskObj = new GameObject();
				taskObj.AddComponent<MusicScene>();
			} 
			else if (tab.view == TaskChooseAnswers.View.Video)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<VideoScene>();
			}
			else if (tab.view == TaskChooseAnswers.View.UserInfo)
			{
				taskObj = new GameObject();
				// InitScene runs right after the component is added, before base.Init parents the
				// object.
				taskObj.AddComponent<UserInfoScript>().InitScene();
			}
			else if (tab.view == TaskChooseAnswers.View.Shop)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<ShopScene>();
			}
			else if (tab.view == TaskChooseAnswers.View.Drop)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<TaskChooseAnswersDropScript>();
			} 
			else if (tab.view == TaskChooseAnswers.View.ImagePairs)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<TaskChooseAnswersImagePairsScript>();
			} 
			else if (tab.view == TaskChooseAnswers.View.Toggle)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<TaskChooseAnswersToggleScript>();
			} 
			else if (tab.view == TaskChooseAnswers.View.Snake)
			{
				taskObj = new GameObject();
				taskObj.AddComponent<TaskSnakeScript>();
			} 
			else if (tab.view == TaskChooseAnswers.View.Chat)
			{
				int len = tab.answers.Length;
				// With no answers, chooseItems is left as it was.
				if (len > 0)
				{
					tab.chooseItems = new ChooseItem[len];
					for (int i = 0; i < len; i++)
					{
						// A default Color with all components zero stays in use when no background
						// color is given.
						Color clr = new Color();
						if (!String.IsNullOrEmpty(tab.answers [i].itemBgColor))
						{
							// Colors may be separated by ';' or ','; "#FF0000;#00FF00" splits into
							// "#FF0000" and "#00FF00".
							string[] parts = tab.answers [i].itemBgColor.Split (new char[]{ ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
							if (parts.Length > 0)
							{
								clr = Utils.ColorUtils.HexToColor (parts [0]); // use only one first tone
							}
						}
        // Copies id, text and correctness; image data is added below only when present.
        tab.chooseItems[i] = new ChooseItem(tab.answers[i].id, tab.answers[i].text, tab.answers[i].isCorrect, clr, "");
        if (tab.answers[i].imagePaths != null && tab.answers[i].imagePaths.Length != 0)
        {
          // Only the first image path is used, and its caption only if a first image text exists.
          tab.chooseItems[i].imagePath = tab.answers[i].imagePaths[0];
          if (tab.answers[i].imageTexts != null && tab.answers[i].imageTexts.Length != 0)
          {
            tab.chooseItems[i].imageText = tab.answers[i].imageTexts[0];
          }
        }
      }
    }
					taskObj = new GameObject();
					// The same chat script is set to find-words and input-text modes by other
					// behaviours.
					taskObj.AddComponent<TaskChatScript>().chatType = TaskChatScript.ChatType.ChooseAnswer;
    }
    else
    {
      taskObj = new GameObject();
      // Any view not matched above falls back to the default script.
      taskObj.AddComponent<TaskChooseAnswersDefaultScript>();
    }
    taskObj.name = "TaskChooseAnswers";

    base.Init();
  }
}
}
