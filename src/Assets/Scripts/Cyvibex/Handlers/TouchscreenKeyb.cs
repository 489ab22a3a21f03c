/*
 * Wraps Unity's TouchScreenKeyboard in static state, so one on-screen keyboard is shared by all
 * callers. Open creates the keyboard and marks it active. Callers then poll either getInputChar,
 * which reports text appended since the last poll or a single backspace when the text shrank, or
 * getInputStr, which reports the whole text when it changed. setText pushes text into the keyboard
 * and records its length and value, so the next poll doesn't report it as typed. IsClose reads the
 * keyboard status and clears the active and visible flags once it is done or canceled.
 */
using Cyvibex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Cyvibex.Handlers
{
    public class TouchScreenKeyb : MonoBehaviour
    {
        /// <summary>
        /// Shared by every static member; it stays null until Open runs, and IsClose treats null as
        /// closed.
        /// </summary>
        private static TouchScreenKeyboard ts_keyboard = null;

        static string tempTxt = "";
        /// <summary>
        /// Length of the text getInputChar has already reported; only text past this offset comes
        /// back as new input.
        /// </summary>
        static float keybTextLength_Last = 0;

        /// <summary>
        /// Last text seen or set, which getInputStr compares against to detect a change.
        /// </summary>
        static string keyboardTextPrev = "";
        static bool _active = false;
        public static bool visible { get {return _visible;}}
        static bool _visible = false;
        /// <summary>
        /// Holds -1000 until Open sets it to minus half the screen height.
        /// </summary>
        static float _PosY_top = -1000;

        /// <summary>
        /// Set by setText so the next getInputChar call takes tempTxt instead of reading the
        /// keyboard.
        /// </summary>
        static bool bIsSetText = false;
       

        static int keybHeight = 0;
        public static bool IsClose()
        {
            bool ret = true;
            if (ts_keyboard != null)
            {
                ret = ts_keyboard.status == TouchScreenKeyboard.Status.Canceled || ts_keyboard.status == TouchScreenKeyboard.Status.Done;
                // Visibility is refreshed from the status on each call, then forced false below
                // once the keyboard is finished.
                _visible = ts_keyboard.status == TouchScreenKeyboard.Status.Visible;
                if (ret)
                {
                    _visible = false;
                    _active = false;
                }
            }
            return ret;            
        }

        // 1. kutuya text girdirmek icin
        public static string setText(string text)
        {
            string ret = "";
            if (_active)
            {
                tempTxt = text;
                bIsSetText = true;
                if (Application.platform != RuntimePlatform.WindowsEditor)
                {
                    ts_keyboard.text = tempTxt;
                }
                // These records are updated even on the Windows editor, where the native text
                // isn't written, so neither poll method reports the set text as typed input.
                keybTextLength_Last = tempTxt.Length;
                keyboardTextPrev = text;
            }
            else
                ret = "_active == false";

            return ret;
        }

        public static bool Active
        {
            get { return _active; }
            set
            {
                _active = value;

                // Deactivating also hides any existing native keyboard; setting true does not
                // reopen it.
                if (!value)
                {
                    _visible = false;
                    if (ts_keyboard != null)
                    {
                        ts_keyboard.active = false;
                    }
                }                
            }
        }

        public static string Open(TouchScreenKeyboardType keybType, bool hideInput, bool autocorrection, bool multiline, Color fontColor = default(Color))
        {
            _PosY_top = -CyvibexController.ScreenHeight / 2f;

            string ret_message = "";

            if (fontColor != default(Color)) 
            {
                int r = (int)(fontColor.r * 0xff);
                int g = (int)(fontColor.g * 0xff);
                int b = (int)(fontColor.b * 0xff);
                int a = (int)(fontColor.a * 0xff);

                ColorUtils.argb(a, r, g, b);

            }
            else 
            {
                ColorUtils.argb(0xff, 0x96, 0x96, 0xff);
            }

            
            TouchScreenKeyboard.hideInput = hideInput;
            
            // Opens with empty text, not secure and not as an alert; the result replaces any
            // earlier keyboard.
            ts_keyboard = TouchScreenKeyboard.Open("", keybType, autocorrection, multiline, false, false);

            // Returns "ok" only if the keyboard came up active; otherwise it returns an empty
            // string with _active false.
            if (ts_keyboard != null && ts_keyboard.active)
            {
                _active = true;
                _visible = false;
                // Offsets restart at 0, so the first typed characters count from the start of the
                // text.
                keybTextLength_Last = 0;
                ret_message = "ok";
            }
            else
               _active = false;
           

            return ret_message;

        }

        public static float getPosY_top()
        {
            return _PosY_top;
        }

        public static string getInputChar()
        {
            string ret_Char = string.Empty;

            bool bIsInputInfo = false;

            string strKeyboardText = "";

            if (_active)
            {
                // settext()
                if (bIsSetText)
                {
                    // A pending setText is consumed here, but bIsInputInfo stays false, so this
                    // call returns empty.
                    bIsSetText = false;

                    strKeyboardText = tempTxt;
                }
                else
                {
                    if (Application.platform != RuntimePlatform.WindowsEditor)
                    {
                        strKeyboardText = ts_keyboard.text;

                        bIsInputInfo = true;
                        // After a cancel the offset drops to 0, so the whole remaining text is
                        // returned below as new input.
                        if (ts_keyboard.status == TouchScreenKeyboard.Status.Canceled)
                        {
                            // workaround too long text after closed keyboard
                            keybTextLength_Last = 0;
                        }
                    }
                }
                        
            }

            if (bIsInputInfo)
            {
                if (strKeyboardText.Length != keybTextLength_Last)
                    tempTxt = strKeyboardText;

                // E.g. offset 3 and text abcd returns d with offset 4; text ab returns one \b
                // however many characters went, with offset 2; a same-length change returns empty.
                if (tempTxt.Length > keybTextLength_Last)
                {
                    ret_Char = tempTxt.Substring((int)keybTextLength_Last);

                    keybTextLength_Last = tempTxt.Length;
                }
                else if (tempTxt.Length < keybTextLength_Last)
                {
                    keybTextLength_Last = tempTxt.Length;

                    ret_Char = "\b";
                }
            }
            

            return ret_Char;
        }

        public static string getInputStr(int allText_length)
        {
            string ret_Char = string.Empty;
            bool bGetKeybTexOK = false;

            if (Application.platform != RuntimePlatform.WindowsEditor) 
            {
                if (ts_keyboard != null && ts_keyboard.active)
                {
                    tempTxt = ts_keyboard.text;                
                    bGetKeybTexOK = true;
                }
            }
           
            if (bGetKeybTexOK)
            {
                // E.g. prev hi and text hi! returns hi!; cleared text returns \0, which sets it
                // apart from the empty string meaning no change.
                if (tempTxt != keyboardTextPrev)
                {
                    if (tempTxt != "")
                    {
                        ret_Char = tempTxt;
                    }
                    else
                    {
                        ret_Char = "\0";
                    }
                    
                }
                else
                {
                    ret_Char = "";
                }
                
                keyboardTextPrev = tempTxt;
            }
            else
            {
                ret_Char = "";
            }
            return ret_Char;
        }

        /// <summary>
        /// Writes PlatformAPIs.isKnownFocusLoss only when the new value differs from the current
        /// one.
        /// </summary>
        static void SetKnownFocusLossFlag (bool value) 
		{
			// should ignore if invalid update here
			// false, but already focused loss, no change
			if (!value && PlatformAPIs.isKnownFocusLoss)
			{
				PlatformAPIs.isKnownFocusLoss = value;
			}
			// true, but not focused loss already, no change
			else if (value && !PlatformAPIs.isKnownFocusLoss)
			{
				PlatformAPIs.isKnownFocusLoss = value;

			}
		}
    }
}
