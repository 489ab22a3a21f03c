using System.Collections;
using UnityEngine;

using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Results;

namespace Cyvibex.TaskScripts
{
	/// <summary>
	/// Image pairs (memory game): each answer's image is on two cards, shuffled and face down (TaskChooseAnswersScript lays them out).
	/// A tap turns a card; two turned cards of the same answer stay open as a found pair, others turn back.
	/// Done when every pair is found.
	/// </summary>
	public class TaskChooseAnswersImagePairsScript : TaskChooseAnswersScript 
	{
		/// <summary>
		/// Seconds a mismatched pair stays face up before both cards turn back.
		/// </summary>
		private const float showMismatchTime = 1f;

		/// <summary>
		/// Index of the card waiting for its partner; -1 means no card is waiting.
		/// </summary>
		private int firstOpenIdx = -1;
		/// <summary>
		/// True while a mismatched pair is still showing. Taps are ignored until CloseCardsIe turns
		/// both cards back.
		/// </summary>
		private bool isClosing;

		// a card's size: as the images view's square items
		protected override GameObject GetAreaPrefabs()
		{
			var areaPrefab = new GameObject("ItemSize");
			var areaSize = oWorkArea.GetComponent<BoxCollider>().size;
			// The card is 8% of the work area's height wide and 10% tall. A height of 100 gives an
			// 8 by 10 card.
			areaPrefab.AddComponent<RectTransform>().sizeDelta = new Vector2(areaSize.y * 0.08f, areaSize.y * 0.1f);
			return areaPrefab;
		}

		protected override void SetAreasGridProperty(out Vector2 areaPadding, out Vector2 areaSpacing, out Color areasColor)
		{
			areaPadding = new Vector2(CyvibexController.padding * 1.5f, CyvibexController.padding * 1.5f);
			areaSpacing = Vector2.zero;
			areasColor = new Color(1f, 1f, 1f, 0.5f);
		}

		// each card gets its answer's picture and text
		protected override void SetItemsToAreas(GameObject prefObj, Texture2D[] textures, Color[] areasColors, string[] texts, bool isBgTextures = false)
		{
			TaskUtils.CreateImageTextPlholder(answerObjects, textures, texts, areasColors, Color.white, CyvibexController.padding, null,
				isBgTextures, false, false, true, task.itemType, task.sharedAnswersBackground, task.isFillShape);
		}

		public override void OnCreateAnswers()
		{
			for (var i = 0; i < answerObjects.Length; i++) {
				SetFaceUp(i, false);
			}
		}

		protected override void SelectButton(int idx, bool isLoad = false)
		{
			var itemAnim = answerObjects[idx].GetComponent<ItemAnim>();
			// When a saved result is loaded, the card belongs to a found pair, so it opens without
			// the pairing steps.
			if (isLoad) {
				itemAnim.isSelected = true;
				SetFaceUp(idx, true);
				return;
			}

			// a found pair, a card already turned, or two cards still showing
			if (itemAnim.isSelected || isClosing || idx == firstOpenIdx) {
				return;
			}

			SetFaceUp(idx, true);
			if (firstOpenIdx < 0) {
				firstOpenIdx = idx;
				return;
			}

			int first = firstOpenIdx;
			// Cleared before the comparison, so the next tap starts a new pair whether or not
			// these two match.
			firstOpenIdx = -1;
			// idMark holds the answer id the base gives each card, so both copies of one answer
			// share it.
			if (answerObjects[first].GetComponent<ItemAnim>().idMark == itemAnim.idMark) {
				// a found pair stays selected (the base's multiple choice would unselect beyond the task's answer count)
				answerObjects[first].GetComponent<ItemAnim>().isSelected = true;
				itemAnim.isSelected = true;
				PlayImageSound(itemAnim);
				isAnswerGiven = true;
				CheckAllCorrect();
			} else {
				StartCoroutine(CloseCardsIe(first, idx));
			}
		}

		// a found pair stays open; an unfound card is turned back by CloseCardsIe
		protected override void UnSelectButton(int idx, bool isLoad = false)
		{
		}

		private IEnumerator CloseCardsIe(int idx1, int idx2)
		{
			isClosing = true;
			yield return new WaitForSeconds(showMismatchTime);
			SetFaceUp(idx1, false);
			SetFaceUp(idx2, false);
			isClosing = false;
		}

		/// <summary> Shows or hides the card's picture and text (its children); the card itself stays. </summary>
		private void SetFaceUp(int idx, bool isFaceUp)
		{
			var cardTrf = answerObjects[idx].transform;
			foreach (var rend in cardTrf.GetComponentsInChildren<Renderer>(true)) {
				// The card's own renderer is its back, so it stays visible while the face is
				// hidden.
				if (rend.transform != cardTrf) {
					rend.enabled = isFaceUp;
				}
			}
			foreach (var text in cardTrf.GetComponentsInChildren<ISunText>(true)) {
				text.gameObj.SetActive(isFaceUp);
			}
		}

		public override bool CheckAllCorrect(bool isLoad = false)
		{
			int foundCount = 0;
			for (var i = 0; i < answerObjects.Length; i++) {
				if (answerObjects[i].GetComponent<ItemAnim>().isSelected) {
					foundCount++;
				}
			}
			// Each answer has two cards, so the task is done only when every card is selected.
			bool isAllFound = foundCount == answerObjects.Length;

			currStatus = isAllFound ? TaskResult.Status.Done : TaskResult.Status.FullyViewed;
			// Reports pairs rather than cards: 6 found cards give 3.
			SelectedAnswCount = foundCount / 2;
			showDonePanelDelayedForOldNav = true;
			NotifyOnNewAnswerGiven(isAllFound, isLoad);
			return isAllFound;
		}
	}
}
