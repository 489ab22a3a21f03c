using UnityEngine;
using Cyvibex.Models;
using Cyvibex.TaskScripts;

namespace Cyvibex.Utils
{
	/// <summary>
	/// Input dialog whose text is sent as a feedback report (bug report, lesson feedback, rating comment) when OK is pressed,
	/// headed by the tag it was opened with.
	/// </summary>
	public class ReportDialog : InputDialog
	{
		string reportTag = string.Empty;

		public static new ReportDialog Instance
		{
			get
			{
				// If the shared instance is missing or is a plain InputDialog, it is destroyed and
				// replaced, so the cast below cannot fail.
				if (!(_instance is ReportDialog))
				{
					if (_instance != null)
						DestroyInstance();
					GameObject go = new GameObject("ReportDialog");
					_instance = go.AddComponent<ReportDialog>();
				}
				return (ReportDialog)_instance;
			}
		}

		public ReportDialog CreateObj(Transform parentTrf, Vector2 size, Vector3 lpos, string caption, string okText, string cancelText, string tag)
		{
			// A null tag becomes empty, so the report still starts with a newline before the text.
			reportTag = tag ?? string.Empty;
			CreateObj(parentTrf, size, lpos, caption, okText, cancelText);
			return this;
		}

		protected override void OnOk()
		{
			// Text that is empty or only whitespace sends nothing, but the dialog still closes
			// through base.OnOk. The lesson number and task id are -1 when there is no lesson
			// scene, no lesson or no current task.
			string reportText = Text.Trim();
			if (reportText.Length > 0)
			{
				Lesson lesson = _LessonScene != null ? _LessonScene.lesson : null;
				TaskScript taskScript = lesson != null ? lesson.CurrentTaskScript : null;
				int taskId = (taskScript != null && taskScript.CurrentTask != null) ? taskScript.CurrentTask.taskId : -1;
				Feedback.Current.SendFeedback(reportTag + "\n" + reportText, lesson != null ? lesson.number : -1, taskId);
			}
			base.OnOk();
		}
	}
}
