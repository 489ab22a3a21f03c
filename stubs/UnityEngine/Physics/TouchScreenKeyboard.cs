// Stands in for Unity (UnityEngine): TouchScreenKeyboard, the on-screen keyboard: Open shows it, the text the player
// types (Input.AddInputString) goes into its text ("\b" deletes, a line end closes it as Done unless multiline).
namespace UnityEngine
{
	public partial class TouchScreenKeyboard
	{
		public enum Status
		{
			Visible = 0,
			Done = 1,
			Canceled = 2,
			LostFocus = 3,
		}

		static TouchScreenKeyboard s_Open;

		readonly bool m_Multiline;
		string m_Text;
		Status m_Status = Status.Visible;

		TouchScreenKeyboard(string text, bool multiline)
		{
			m_Text = text ?? "";
			m_Multiline = multiline;
		}

		public static bool hideInput { get; set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false)
		{
			if (s_Open != null && s_Open.m_Status == Status.Visible)
				s_Open.m_Status = Status.LostFocus;
			s_Open = new TouchScreenKeyboard(text, multiline);
			return s_Open;
		}

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Status status
		{
			get { return m_Status; }
		}

		// Whether it is shown; setting false hides it (Canceled).
		public bool active
		{
			get { return m_Status == Status.Visible; }
			set
			{
				if (value)
				{
					m_Status = Status.Visible;
					s_Open = this;
				}
				else if (m_Status == Status.Visible)
					m_Status = Status.Canceled;
			}
		}

		// The frame's typed text goes to the shown keyboard.
		internal static void TakeTyping(string typed)
		{
			TouchScreenKeyboard k = s_Open;
			if (k == null || k.m_Status != Status.Visible || string.IsNullOrEmpty(typed))
				return;
			foreach (char c in typed)
			{
				if (c == '\b')
				{
					if (k.m_Text.Length > 0)
						k.m_Text = k.m_Text.Substring(0, k.m_Text.Length - 1);
				}
				else if (c == '\n' || c == '\r')
				{
					if (!k.m_Multiline)
					{
						k.m_Status = Status.Done;
						return;
					}
					k.m_Text += "\n";
				}
				else
					k.m_Text += c;
			}
		}

		internal static void ResetState()
		{
			s_Open = null;
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
	}
}
