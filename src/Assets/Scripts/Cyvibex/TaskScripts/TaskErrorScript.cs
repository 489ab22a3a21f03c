/*
 * Shows an error screen for a task that failed to load. The title and description text sit in the
 * top-left corner, and the task's own details appear only in developer mode. The script then hides
 * the loading indicator and switches the navigation bar to error mode.
 */
using DG.Tweening;
using UnityEngine;

using Cyvibex.Models.Tasks;
using UnityEngine.UI;
using SimpleJSON;
using UVector2 = UnityEngine.Vector2;
using UVector3 = UnityEngine.Vector3;
using Cyvibex.Common;

namespace Cyvibex.TaskScripts
{
    public class TaskErrorScript : TaskScript
    {
        void Start()
        {
            var t = Task.CurrentTask as TaskError;
            
            // Nothing is built, and the loading indicator stays, unless the current task is a
            // TaskError.
            if (t == null) return;

            var title = UTextCreate.CreateUiTextGO(this.gameObject, "Title", true);
            title.TextContainerSize = new UVector2(ScreenWidth, ScreenHeight);
            title.FontSize(45, 25);
            var titleGO = title.gameObj;
            var description = UTextCreate.CreateUiTextGO(this.gameObject, "Description", true);
            description.TextContainerSize = new UVector2(ScreenWidth, ScreenHeight);
            description.FontSize(45, 25);
            var descriptionGO = description.gameObj;

            var pos = titleGO.transform.position;
            // Offsets from the screen centre place the title padding in from the top-left corner.
            pos.x = -ScreenWidth / 2f + padding;
            pos.y = ScreenHeight / 2f - padding;
            titleGO.transform.position = pos;

            pos = descriptionGO.transform.position;
            pos.x = -ScreenWidth / 2f + padding;
            // The description sits below the title, 4.5 paddings down from the top plus the
            // title's rendered height.
            pos.y = ScreenHeight / 2f - padding * 4.5f - title.renderedHeight;
            descriptionGO.transform.position = pos;

            // Outside developer mode, the task's own text is replaced by a fixed message.
            if(Settings.DeveloperMode)
            {
                if (!string.IsNullOrEmpty(t.title))
                    title.text = t.title;
                if (!string.IsNullOrEmpty(t.description))
                    description.text = t.description;
            }
            else
            {
                title.text = "Task loaded with error!";
                description.text = "";
            }

            HideLoadingIndicator(false);

            if (_NavigationBar != null)
                _NavigationBar.SetOnErrorMode();

        }
    }
}
