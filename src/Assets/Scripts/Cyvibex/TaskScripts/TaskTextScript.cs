/*
 * Shows a text task as a title and a body text stacked from the top-left corner of the screen,
 * skipping any that is empty, then marks the task loaded. OnVoiceoverFinished starts a countdown
 * on the forward button.
 */
using UnityEngine;
using Cyvibex.Models.Tasks;
#pragma warning disable 0618

namespace Cyvibex.TaskScripts {

    public class TaskTextScript : TaskScript {

        private Transform taskImage;
        private TaskTextsMap task;
        private GameObject phrTextObj, bgHeaderArea;
        private Rect rectHeaderArea;

        //setup text

        void Start()
        {
            task = InitCurrentTask() as TaskTextsMap;

            if (task == null)
            {
                return;
            }

            //set title and text
            Vector3 screenPos;
            // yPos is the distance from the screen top to the next block; each block adds its
            // rendered height plus padding. Example: with padding 20 and a title 60 high, the
            // title sits 20 below the top and the text 100 below it.
            float yPos = CyvibexController.padding;
            if (!string.IsNullOrEmpty(task.title)) {

                ISunText ut = UTextCreate.CreateUiTextGO(gameObject, "Title", true);
                GameObject gameObj = ut.gameObj;
                ut.text = task.title;
                // ForceMeshUpdate is called before renderedHeight is read below.
                ut.ForceMeshUpdate();
                screenPos = gameObj.transform.position;
                // Left edge inset by one padding from the screen's left side.
                screenPos.x = -CyvibexController.ScreenWidth / 2 + CyvibexController.padding;
                screenPos.y = CyvibexController.ScreenHeight / 2 - yPos;
                gameObj.transform.position = screenPos;
                yPos += ut.renderedHeight + CyvibexController.padding;

            }
            if (!string.IsNullOrEmpty(task.text)){

                ISunText ut = UTextCreate.CreateUiTextGO(gameObject, "Text", true);
                GameObject gameObj = ut.gameObj;
                ut.text = task.text;
                ut.ForceMeshUpdate();
                screenPos = gameObj.transform.position;
                screenPos.x = -CyvibexController.ScreenWidth / 2 + CyvibexController.padding;
                screenPos.y = CyvibexController.ScreenHeight / 2 - yPos;
                gameObj.transform.position = screenPos;
                yPos += ut.renderedHeight + CyvibexController.padding;

                
            }

            SetTask();
            // The loading indicator is hidden only outside preview mode.
            if(!PreviewMode)
                HideLoadingIndicator(false);

            // The task is marked loaded only after the layout is done.
            _loaded = true;
        }

        public void OnVoiceoverFinished() {
            // Starts a 15-second circle timer with no icon on the forward button.
            frwButtonTScript.SetCircleTimer(15, false, CyvibexController.ButtonTypes.NoIcon);
        }

    }
}
