/*
 * Shows a question bubble, a multiline input field and a send arrow below it, built from the top
 * of the screen downwards in Start, which then loads an earlier answer back into the field. A tap
 * on the arrow takes the typed text as the answer if its trimmed length is over one, marks the
 * task answered and saves it.
 */
using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// Input-text task, plain view (the chat view is TaskChatScript's): the task's question in the title bubble, an input field
    /// the child taps and types into, and the send arrow. An answer of more than one letter (as the chat counts it) ends the task
    /// and is kept in the result's text; a shorter one is not taken.
    /// </summary>
    public class TaskInputTextScript : TaskScript
    {
        private TaskInputText task;
        private SunInputText input;
        private string answer;

        void Start()
        {
            task = (TaskInputText)InitCurrentTask();
            if (task == null) return;

            // Header height passed to CreateAreaUI: 25 unless an area named "bubble" exists, and
            // if there are several, the last one wins.
            float headerPc = 25f;
            if (task.areas != null)
            {
                foreach (var area in task.areas)
                    if (area.name == "bubble") headerPc = area.rect.height;
            }
            float y = CyvibexController.ScreenHeight / 2f - answerAreaHeight;
            Rect headerRect;
            GameObject headerArea = TaskUtils.CreateAreaUI("headerArea", gameObject, y, headerPc, 100f, out headerRect);
            float padding = CyvibexController.GetPadding();
            TaskUtils.CreateBubble(sTitle, headerRect.size, "BubbleTitle", headerArea.transform, -10f, false, 0f, 0f,
                new Vector4(padding, padding, padding, 0f), string.Empty, task.headerBgColor, task.headerTextColor);

            // the field's position is its top edge
            y -= headerRect.height + CyvibexController.padding;
            Vector2 inputSize = new Vector2(CyvibexController.ScreenWidth - 4 * CyvibexController.padding, CyvibexController.ScreenHeight * 0.2f);
            input = SunInputText.CreateNewObj("AnswerInput", transform, inputSize, new Vector3(0, y, -10f), TextAnchor.UpperLeft, false, 40,
                SunInputText.Flag.Multiline | SunInputText.Flag.OutsideTap);
            input.SetColorScheme(task.inputTextColor != new Color() ? task.inputTextColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault],
                task.inputBgColor);

            Vector2 buttonSize = new Vector2(60, 60);
            // The arrow sits under the field's right end: with screen width 1080 and padding 20
            // the field is 1000 wide and the arrow's centre x is 500 - 30 = 470.
            ButtonS_UI confirmButton = ButtonS_UI.CreateButtonS(transform, new Vector3(inputSize.x / 2 - buttonSize.x / 2, y - inputSize.y - CyvibexController.padding - buttonSize.y / 2, -10f),
                CyvibexController.ButtonTypes.UpArrow, buttonSize, CyvibexController.ButtonColors.Blue);
            confirmButton.SubscribeOnButtonClick((int n) => OnConfirm());

            LoadResult();
            SetTask();
            _loaded = true;
        }

        private void OnConfirm()
        {
            // Trimmed input of one character or less is ignored, so "a" or " a " do nothing while
            // "ab" is taken, untrimmed; once the status is Done, taps do nothing.
            if (input.Text.Trim().Length <= 1 || currStatus == TaskResult.Status.Done) return;

            answer = input.Text;
            input.CloseKeyb();
            SelectedAnswCount = 1;
            NotifyOnNewAnswerGiven(true);
            SaveResult();
        }

        void Update()
        {
            if (InitBaseTaskUpdate() && input.IsSelected)
                input.UpdateInputText();
        }

        public override void SaveResult()
        {
            if (PreviewMode || !_loaded) return;

            // A new result object is built on each save, so it carries only the text.
            TaskInputTextResult result = new TaskInputTextResult(task.taskId);
            result.text = answer;
            SaveCurrentResult(result);
        }

        private void LoadResult()
        {
            TaskInputTextResult result = LessonResult.GetTaskResult(task) as TaskInputTextResult;
            if (result == null || string.IsNullOrEmpty(result.text)) return;

            // The restored text also goes back into the field, and the stored status tells
            // NotifyOnNewAnswerGiven whether the answer was Done.
            answer = input.Text = result.text;
            SelectedAnswCount = 1;
            NotifyOnNewAnswerGiven(result.status == TaskResult.Status.Done, true);
        }
    }
}
