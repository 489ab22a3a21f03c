/*
 * Shows a numeric captcha panel with a header, a note, a random arithmetic question from localized
 * strings, an on-screen keypad and an OK button over a fading overlay. CreateCaptcha builds the
 * panel and its component, and CreateInstance lays everything out from top to bottom, then slides
 * the panel in from startPos and reveals the OK button. Keypad presses build userAnswerTxt, which
 * is shown after the question. OK compares the input with the stored answer and either closes the
 * panel or shakes it and draws a new question, then reports the result through callbackOk. The
 * question, answer, input and question text object are static, so every Captcha instance shares
 * them.
 */
using System;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.Utils
{
	public class Captcha : CyvibexController
	{
        private Transform _tr;

        private SunSprite captchaOverlay;
        private Vector3 startPos;
		private GameObject[] digBtns;
        private CustomKeyboard customKeyboard;


        private Action<bool> callbackOk;
        private Action callbackBack;

        private ButtonS_UI buttonOk;
        private ButtonS_UI buttonBack;

        private int answerMaxLength = 10;
        private string backspace = "<";
        private Color questionColor = ColorUtils.cyvibexColors[CyvibexColors.Blue];
        private static ISunText questionSunText;
        private static string userAnswerTxt;
        private static string answerTxt;
        private static string questionTxt;

		public static Captcha CreateCaptcha(string name, Transform parentTrf, Vector3 localPos, Vector3 startPos, Vector2 size, string header = "", string note = "", string buttonOkText = "OK", string btnLabels = "123456789.0<")
		{
            // Heights below 550 are raised to 550 so the header, note, question, keypad and OK
            // button fit.
            if (size.y < 550f) size.y = 550f;
            SunSprite captchaPanel =  SunSprite.CreateSpriteFromCollection((string.IsNullOrEmpty(name)  ? "CaptchaPanel" : name), parentTrf, size, "ButtonIconCollection", "panelBorder", false, false, 0.5f, 1f);

            captchaPanel.transform.localPosition = localPos;
            Captcha captchaUI = captchaPanel.gameObject.AddComponent<Captcha>();

            captchaUI.CreateInstance(size, localPos, startPos, header, note, buttonOkText, btnLabels);
            return captchaUI;
		}

        void CreateInstance(Vector2 size, Vector3 lPos, Vector3 sPos, string header = "", string note = "", string buttonOkText = "OK", string btnLabels = "123456789.0<")
		{
            _tr = transform;
            // The panel starts at sPos and is tweened to lPos at the end; HideAndDestroy later
            // slides it to the negation of startPos.
            _tr.localPosition = startPos = sPos;
            float offsetY = 0;

            // A question is drawn and the input cleared before the question text is created,
            // because that text shows questionTxt.
            GetNewAnswerQuestion();
            userAnswerTxt = "";

            float halfSizeY = size.y / 2;

            //Create header
            ISunText headerSunTxt = UTextCreate.CreateUiTextGO(gameObject, "Header", true);
            headerSunTxt.transf.SetParent(_tr);
            float headerHeigth = 80;
            headerSunTxt.TextContainerSize = new Vector2(size.x * 0.9f, headerHeigth);
            headerSunTxt.transf.transform.localPosition = new Vector3(0, halfSizeY - headerHeigth / 2 - padding, -1);
            headerSunTxt.FontSize(40, 10);
            headerSunTxt.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
            headerSunTxt.text = header;
            offsetY += headerHeigth;

            //Create note
            ISunText noteSunTxt = UTextCreate.CreateUiTextGO(gameObject, "Note", true);
            noteSunTxt.transf.SetParent(_tr);
            // Notes longer than 20 characters get 160 units of height instead of 40.
            float noteHeigth = (note.Length > 20) ? 160 : 40;
            noteSunTxt.TextContainerSize = new Vector2(size.x * 0.9f, noteHeigth);
            noteSunTxt.transf.transform.localPosition = new Vector3(0, halfSizeY - offsetY - noteHeigth / 2 - padding, -1);
            noteSunTxt.FontSize(40, 10);
            noteSunTxt.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
            noteSunTxt.text = note;
            offsetY += noteHeigth;

            //Create  Question
            questionSunText = UTextCreate.CreateUiTextGO(gameObject, "Question", true);
            questionSunText.transf.SetParent(_tr);
            float questionHeigth = 80;
            questionSunText.TextContainerSize = new Vector2(size.x * 0.9f, questionHeigth);
            questionSunText.transf.transform.localPosition = new Vector3(0, halfSizeY - offsetY - questionHeigth / 2 - padding, -1);
            questionSunText.FontSize(40, 10);
            questionSunText.color = questionColor;
            questionSunText.text = questionTxt;
            offsetY += questionHeigth;

            // Create ButtonBack
            buttonBack = ButtonS_UI.CreateButtonS(_tr, new Vector3(size.x / 2 - 10, size.y / 2 - 10, -padding * 2), ButtonTypes.Close, ButtonColors.Red, "");
            buttonBack.SubscribeOnButtonClick((string n) =>
            {
                callbackBack?.Invoke();
                HideAndDestroy();
            });
            buttonBack.gameObject.name = "buttonBack";

            // ButtonOk
            Vector2 okSize =  new Vector2 (0.7f * size.x, 57);
            float okPosY = -size.y / 2 + okSize.y / 2 + padding * 2;
            buttonOk = ButtonS_UI.CreateButtonS(_tr, new Vector3(0, okPosY, -padding * 2), ButtonTypes.NoIcon, okSize, ButtonColors.Blue, buttonOkText, 0, 45);
            buttonOk.SubscribeOnButtonClick((string n) =>
            {
				// This is an exact string comparison, so "109.0" does not match "109".
				bool success = userAnswerTxt == answerTxt;
				if (success)
                    HideAndDestroy();
                else
                    OnWrongAnswer();

                callbackOk?.Invoke(success);
            });
            // The button stays hidden until the slide-in completes, then scales up from near zero.
            buttonOk.gameObject.SetActive(false);


            CustomKeyboard.BackSpcPos BackSpcPos = CustomKeyboard.BackSpcPos.InEnd;
            customKeyboard = CustomKeyboard.CreateInstance(transform, CustomKeyboard.KeybType.ColoredCircle, btnLabels,  false,
                new Vector2(size.x / 2, size.x / 2 * 1.334f), BackSpcPos, true, Vector2.one * padding * 0.9f);
            // Centres the keypad between the question and the OK button: with height 550 and a
            // short note, offsetY is 200, so y = 275 - 200 - (550 - 200 - 57) / 2 = -71.5.
            customKeyboard.transform.localPosition = new Vector3(0, halfSizeY - offsetY - (size.y - offsetY - okSize.y) / 2, -padding * 0.1f);

            customKeyboard.SupscribeOnInputEvents(null, OnMouseUpBackSpBtn, OnMouseUpButton);


            //move to screen 
            _tr.DOLocalMove(lPos, 0.3f).SetEase(Ease.OutSine).OnComplete(() => {
				Vector3 prevScale = buttonOk.gameObject.transform.localScale;
				buttonOk.gameObject.transform.localScale = nearZeroVector;
				buttonOk.gameObject.SetActive(true);
				soundControl.PlayNewAudioOnce(soundControl.dragSound);
				buttonOk.gameObject.transform.DOScale(prevScale, 0.3f).SetEase(Ease.OutBack);
			});

            //Renders overlay
            captchaOverlay = TaskUtils.OverlayFadeIn(transform.parent, lPos.z + 1f);
        }

        /// <summary>
        /// Removes the last typed character and redraws the question without its "?"; empty input
        /// is left unchanged.
        /// </summary>
        public void OnMouseUpBackSpBtn()
        {
            if (userAnswerTxt.Length > 0)
            {
                userAnswerTxt = userAnswerTxt.Remove(userAnswerTxt.Length - 1);
                questionSunText.text = questionTxt.Replace("?", "") + userAnswerTxt;
            }
		}


        public void OnMouseUpButton(string btnText, int btnIdx = -1)
		{
			if (string.IsNullOrEmpty(btnText) == false)
			{
                // Only the last character of the button label is used as the key value.
                string btnValue = btnText.Substring(btnText.Length - 1);
                if (btnValue == ".")
				{
                    // A point is ignored when the input is empty or already contains one.
                    if (userAnswerTxt.IndexOf(".") > 0 || userAnswerTxt.Length == 0)
                        return;
				}

                if (btnValue != backspace)
				{
					// A character is appended only while the input length is at most
					// answerMaxLength; the backspace label never appends and only redraws.
					if (userAnswerTxt.Length <= answerMaxLength)
                        userAnswerTxt += btnValue;
				}

				// For example, question "17+92=?" with input "10" displays "17+92=10".
				questionSunText.text = questionTxt.Replace("?", "") + userAnswerTxt;
			}
		}

        void GetNewAnswerQuestion()
        {
            int lvl = Features.GetInt("CaptchaDifficultLevel");

            // Keys take the form captcha_adult_d{level}_{n}, with n drawn from [0, count) because
            // the integer Random.Range excludes its upper bound.
            string key_query = "captcha_adult_d" + lvl + "_";
            string key = key_query + UnityEngine.Random.Range(0, Localization.GetKeyCount(key_query));

            string question = Localization.Translate(key, "en");
            // If Translate returns the key itself, there is no entry and the built-in question is
            // used instead. The answer is everything after the last "?", here "109", and the
            // question keeps the text up to and including that "?".
            if (question == key) question = "17+92=?109";

            answerTxt = question.Substring(question.LastIndexOf("?") + 1);
            questionTxt = question.Remove(question.LastIndexOf("?") + 1);
        }

        public void OnWrongAnswer()
		{
            GetNewAnswerQuestion();
            userAnswerTxt = "";

            questionSunText.color = Color.red;
            // The new question and the normal colour appear only after the 0.3 s shake; until then
            // the old text stays red.
            _tr.DOShakePosition(0.3f, 8, 20, 0, false, false).OnComplete(() => {
                questionSunText.text = questionTxt;
                questionSunText.color = questionColor;
            });
        }

        public void SubscribeToOkButtonClick(Action<bool> action) => callbackOk = action;
        public void SubscribeToCancelButtonClick(Action action) => callbackBack = action;
        public void UnSubscribeToButtonClick() { callbackBack = null; callbackOk = null; }

		public void HideAndDestroy()
		{
            TaskUtils.OverlayFadeOut(captchaOverlay, 0.2f);
			// After the 0.5 s slide, both callbacks are cleared before the panel is destroyed.
			_tr.DOLocalMove(-startPos, 0.5f).OnComplete(() => {
                UnSubscribeToButtonClick();
				Destroy(gameObject);
			});
		}

        /// <summary>
        /// Passes the pointer position to the keypad every frame once the keypad exists.
        /// </summary>
        private void Update()
        {
			if (customKeyboard != null)
			    customKeyboard.UpdateThis(InputS.mousePosition);
        }
    }
}
