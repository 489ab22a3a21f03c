/*
 * Picks the scene component for an animated-story task by its view, attaches it to a new
 * GameObject, names the object and lets the base Init parent it under this behaviour. Every view
 * keeps the name "TaskAnimatedStory" except TaskMap, which becomes "TaskMap" to match the object
 * TaskMapBehaviour builds.
 */
using System;
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;
using Cyvibex.Scenes;

namespace Cyvibex.TaskBehaviours
{
	public class TaskAnimatedStoryBehaviour : TaskBehaviour
	{
		protected override void Init()
		{
			TaskAnimatedStory tas = (TaskAnimatedStory) CurrentTask;
			String name = "TaskAnimatedStory";

			if (tas.view == TaskAnimatedStory.View.AnimStory) {
				// The AnimStory view passes the component type to the GameObject constructor, so
				// the script is attached and the name set in one step.
				taskObj = new GameObject(name, typeof(TaskAnimatedStoryScript));
			} else if (tas.view == TaskAnimatedStory.View.ShareScene) {
				taskObj = new GameObject();
				taskObj.AddComponent<Cyvibex.Scenes.ShareScreen>();
			} else if (tas.view == TaskAnimatedStory.View.RateScene) {
				taskObj = new GameObject();
				taskObj.AddComponent<Cyvibex.Scenes.RateScreen>();
			} else if (tas.view == TaskAnimatedStory.View.WelcomeScene) {
				taskObj = new GameObject();
				taskObj.AddComponent<Cyvibex.Scenes.WelcomeScene>();
			}  else if (tas.view == TaskAnimatedStory.View.NotifyScene) {
				taskObj = new GameObject();
				taskObj.AddComponent<Cyvibex.Scenes.NotifyScene>();
			} else if (tas.view == TaskAnimatedStory.View.TaskMap) {
				taskObj = new GameObject();
				taskObj.AddComponent<Cyvibex.TaskScripts.TaskMapScript>();
				name = "TaskMap";
			}
            else if (tas.view == TaskAnimatedStory.View.PaperScene)
            {
                taskObj = new GameObject();
                taskObj.AddComponent<Cyvibex.Scenes.PaperScene>();
            }
            else if (tas.view == TaskAnimatedStory.View.LabScene)
            {
                taskObj = new GameObject();
                taskObj.AddComponent<Cyvibex.Scenes.LabScene>();
            }
            // Runs after the branches so the chosen name, including the TaskMap rename, is applied
            // before base.Init parents the object.
            taskObj.name = name;
            base.Init();
		}
	}
}
