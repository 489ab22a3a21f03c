/*
 * Runs a bubble-text task. Start stops early when no task is returned or its text is empty.
 * Otherwise an image path starts an asynchronous texture load, and the load callback chains into
 * LoadTaskAreas and then SetTask. When there is no image path, nothing further is set up here.
 */
using UnityEngine;
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskScripts
{
    public class TaskBubbleScript : TaskScript
    {
        TaskBubble task;

        Rect rectBubbleArea;
        Rect rectImageArea;
        GameObject bgImageArea;
        float json_tail_posX_InPercent;
        
        #region Unity method(s)

        void Start()
        {
            task = (TaskBubble)InitCurrentTask();
            if (task == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(task.text))
            {
                Debug.LogWarning("No text text!");
                return;
            }


            if (!string.IsNullOrEmpty(task.imagePath))
            {
                // The loaded texture itself is unused; the callback only advances setup to loading
                // the task areas.
                Storage.GetTexture(task.imagePath, ImageTextureLoaded);
            }
        }

        #endregion
        
        private void ImageTextureLoaded(Texture2D texture)
        {
            LoadTaskAreas(SetAreas);
        }

        private void SetAreas(Task.Area[] areasData, UnityEngine.BoxCollider bkgCollider)
        {
            SetTask();
        }

        public override void SaveResult()
        {
            if (PreviewMode == true)
            {
                return;
            }

            // The result records only the task id.
            TaskBubbleResult result = new TaskBubbleResult(task.taskId);
            SaveCurrentResult(result);
        }

    }

}
