using System;
using Cyvibex.IO;
using Cyvibex.Models.TaskParts;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// Builds the carousel of a choose-answers task (answers as clouds turning round a circle, CloudsByCircle)
    /// and keeps the selection of its clouds.
    /// </summary>
    public class CarouselHelper : MonoBehaviour
    {
        private const string prefCloudPath = "Prefabs/Tasks/ChooseAnswers/prefCloud";
        private const string prefCloud3dPath = "Prefabs/Tasks/ChooseAnswers/prefCloud3d";
        private const float cloudsPosZ = -10f;

        /// <summary> Why the carousel could not be made (CreateTaskCarousel returned null). </summary>
        public string debugErrMsg = string.Empty;

        private GameObject[] cloudObjs;
        private Action<int, bool> OnClickUpItemEffectEvent;

        /// <summary>
        /// Only one listener is kept: subscribing again replaces the earlier callback.
        /// </summary>
        public void SubscribeOnClickUpItemEffectEvent(Action<int, bool> callback)
        {
            OnClickUpItemEffectEvent = callback;
        }

        /// <summary>
        /// Creates a cloud for each answer in parentTrf, loads the answers' images, then sets the clouds round the circle
        /// and hands them to onCreated. posXPc, posYPc: centre of the drag circle in percents of the screen;
        /// radiusPc: the circle's radius in percents of the parent's width; animSpeed: turning speed (degrees a second).
        /// </summary>
        public CloudsByCircle CreateTaskCarousel(Transform parentTrf, bool is3D, bool choiceSingle, float posXPc, float posYPc, float itemHeight,
            float radiusPc, float animSpeed, Answer[] answers, Texture2D[] images, Texture2D[] imagesHighlighting, Action<GameObject[]> onCreated)
        {
            // With no answers there are no clouds, so the caller gets null and the reason in
            // debugErrMsg.
            if (answers == null || answers.Length == 0)
            {
                debugErrMsg = "Carousel: the task has no answers";
                return null;
            }

            GameObject prefCloud = Resources.Load(is3D ? prefCloud3dPath : prefCloudPath) as GameObject;
            if (prefCloud == null)
            {
                debugErrMsg = "Carousel: prefab " + (is3D ? prefCloud3dPath : prefCloudPath) + " not found";
                return null;
            }

            string[] texts = new string[answers.Length];
            string[] shortTexts = new string[answers.Length];
            string[] imagePaths = new string[answers.Length];
            for (int i = 0; i < answers.Length; i++)
            {
                texts[i] = answers[i].text;
                // A cloud's short text is the answer's first image text when there is one,
                // otherwise the full answer text.
                shortTexts[i] = answers[i].imageTexts != null && answers[i].imageTexts.Length > 0 && !string.IsNullOrEmpty(answers[i].imageTexts[0])
                    ? answers[i].imageTexts[0] : answers[i].text;
                // Only the first image of an answer is shown; an empty path marks a text-only
                // cloud.
                imagePaths[i] = answers[i].imagePaths != null && answers[i].imagePaths.Length > 0 ? answers[i].imagePaths[0] : string.Empty;
            }

            // the clouds must sit beside the task script: CloudsByCircle finds it on its own object
            CloudsByCircle clouds = gameObject.AddComponent<CloudsByCircle>();
            cloudObjs = clouds.CreateClouds(shortTexts, texts, prefCloud, parentTrf.gameObject, 1f, cloudsPosZ, is3D, itemHeight);
            // Clouds come back in the order of answers, so cloud i is answers[i]. itemId keeps
            // that position, and idMark keeps the answer id that SelectCloud looks up after a tap.
            for (int i = 0; i < cloudObjs.Length; i++)
            {
                ItemAnim itemAnim = cloudObjs[i].GetComponent<ItemAnim>();
                itemAnim.itemId = i;
                itemAnim.idMark = answers[i].id;
            }

            // The collider's size.x is its unscaled local size. Example: a width of 1000 with
            // radiusPc 30 gives a radius of 300 on both axes in 2D, and 300 by 75 in 3D, which
            // flattens the circle into an ellipse.
            float parentWidth = parentTrf.GetComponent<BoxCollider>() != null ? parentTrf.GetComponent<BoxCollider>().size.x : CyvibexController.ScreenWidth;
            Vector2 radius = new Vector2(parentWidth * radiusPc / 100f, parentWidth * radiusPc / 100f * (is3D ? 0.25f : 1f));
            // CloudsByCircle takes a drag's angle round (posDrag.x + centre.x, posDrag.y - centre.y): the clouds turn round the parent's centre
            Vector2 centre = new Vector2(-parentTrf.position.x, parentTrf.position.y + CyvibexController.ScreenHeight * posYPc / 100f);

            Action<Texture2D[]> setPositions = (textures) =>
            {
                // Textures may arrive after this helper is destroyed. Unity's == treats a
                // destroyed object as null, so the callback then does nothing.
                if (this == null)
                {
                    return;
                }
                // A null texture makes SetRadiusAndPositions lay the cloud out as text only.
                for (int i = 0; i < textures.Length; i++)
                {
                    if (string.IsNullOrEmpty(imagePaths[i]))
                    {
                        textures[i] = null; // only text in this cloud
                    }
                }
                clouds.SetRadiusAndPositions(centre, radius, textures, choiceSingle, animSpeed, is3D, imagesHighlighting);
                if (onCreated != null)
                {
                    onCreated(cloudObjs);
                }
            };

            // Given images are used only when there is one per answer; otherwise they are loaded
            // from the first image paths.
            if (images != null && images.Length == answers.Length)
            {
                setPositions(images);
            }
            else
            {
                Storage.GetTextures(imagePaths, (textures) => setPositions(textures));
            }
            // The clouds may not be placed yet when this returns; onCreated signals that they are.
            return clouds;
        }

        /// <summary>
        /// Marks the chosen cloud (selIdx: the index of the cloud when the result is loaded, the answer id when it was tapped)
        /// and tells onSelect the text of the choice, whether an answer is given, and whether it came from the saved result.
        /// </summary>
        public void SelectCloud(bool choiceSingle, bool isLoadResult, int selIdx, Action<string, bool, bool> onSelect)
        {
            // Before the carousel exists there is nothing to select, and onSelect is not called.
            if (cloudObjs == null || cloudObjs.Length == 0)
            {
                return;
            }

            // An id that matches no cloud gives -1. Like an out-of-range index, it returns without
            // calling onSelect.
            int idx = isLoadResult ? selIdx : Array.FindIndex(cloudObjs, c => c.GetComponent<ItemAnim>().idMark == selIdx);
            if (idx < 0 || idx >= cloudObjs.Length)
            {
                return;
            }

            // In single choice exactly the chosen cloud ends up selected. In multiple choice the
            // flags stay as the clouds already hold them.
            if (choiceSingle)
            {
                for (int i = 0; i < cloudObjs.Length; i++)
                {
                    cloudObjs[i].GetComponent<ItemAnim>().isSelected = i == idx;
                }
            }

            string answerText = string.Empty;
            bool isAnswerGiven = false;
            // Selected texts are joined in cloud order with a newline between them. isAnswerGiven
            // is true if any cloud is selected.
            for (int i = 0; i < cloudObjs.Length; i++)
            {
                ItemAnim itemAnim = cloudObjs[i].GetComponent<ItemAnim>();
                CircleSprite circleSprite = cloudObjs[i].GetComponent<CircleSprite>();
                if (circleSprite != null)
                {
                    circleSprite.SelectEffect(itemAnim.isSelected);
                }
                if (itemAnim.isSelected)
                {
                    answerText += (isAnswerGiven ? "\n" : string.Empty) + itemAnim.text;
                    isAnswerGiven = true;
                }
            }

            // Restoring a saved result plays no tap effect.
            if (!isLoadResult && OnClickUpItemEffectEvent != null)
            {
                OnClickUpItemEffectEvent(idx, false);
            }

            if (onSelect != null)
            {
                onSelect(answerText, isAnswerGiven, isLoadResult);
            }
        }
    }
}
