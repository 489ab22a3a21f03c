/*
 * Builds a ring of answer items ("clouds") from a prefab, places them around an ellipse through
 * each item's ItemAnim, and turns pointer input into turning the ring or toggling selections.
 * CreateClouds must run first, because it fills cloudsObjs, cloudsCount, sName and textureSize.
 * SetRadiusAndPositions then uses those to set starting angles. UpdateAnswers is then called every
 * frame with pointer positions. A cloud is identified by the index suffix on its name, and every
 * angle is in whole degrees on a grid spaced anglePoints apart. AnimHelper reads the current
 * task's answers, indexed like the clouds, to show a hand hint.
 */
using System;
using UnityEngine;

using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskScripts
{
    public class CloudsByCircle : CyvibexController
    {
        private GameObject[] cloudsObjs;
        private Vector2 vCentr;
        /// <summary>
        /// iAngle is the pointer's angle around vCentr in degrees, after the shift and click
        /// offset. anglePoints is the integer spacing 360 / cloudsCount, e.g. 5 clouds give 72 and
        /// 7 clouds give 51.
        /// </summary>
        private int iAngle,  anglePoints;
        private int angleShift = 90;             //начало отсчета углов
        private int idCloudDraged;
        private string sName = "";
        private GameObject dragCloud;
        /// <summary>
        /// countDrag counts angle changes since the drag last hit the grid. prevAngle is the
        /// previous frame's angle, iSign the turn direction (-1 or 1), and angleShiftClick the
        /// offset that stops the ring jumping on the first move.
        /// </summary>
        private int countDrag, prevAngle, iSign, angleShiftClick;
        /// <summary>
        /// bClick stays true from a press until the first held frame computes the click offset;
        /// bMouseD latches a press until release.
        /// </summary>
        private bool bClick = true, bMouseD, _choiceSingle = false;
        private int cloudsCount;
        private Vector2 textureSize;
        private string[] _shortTexts;
        private float _alfa = 1;
        TaskChooseAnswers task;
        private bool _isCarousel3D;
        private bool isDragging;
        private bool buttonHit;
        private ItemAnim itemAnimSel;
        private Action<string> OnCloudDownEvent;
        private Action<int> OnCloudUpEvent;

        /// <summary>
        /// Each subscription replaces the previous callback, so only one listener of each kind is
        /// kept.
        /// </summary>
        public void SubscribeOnOnCloudDownEvent(Action<string> callback) { OnCloudDownEvent = callback; }
        public void SubscribeOnOnCloudUpEvent(Action<int> callback) { OnCloudUpEvent = callback; }

        void Start()
        {
            // The cast throws if the current task is not a TaskChooseAnswers.
            task = (TaskChooseAnswers)Cyvibex.Models.Tasks.Task.CurrentTask;
        }

        /// <summary>
        /// тк2д слайсед спрайты
        /// </summary>
        /// <param name="shortTexts">The short texts.</param>
        /// <param name="cloudsText">The clouds text.</param>
        /// <param name="prefCloud">The pref cloud.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="alfa">The alfa.</param>
        /// <param name="PosZ">The position z.</param>
        /// <param name="isCarousel3D">if set to <c>true</c> [is carousel3 d].</param>
        /// <param name="itemHeight">Height of the item.</param>
        /// <returns></returns>
        public GameObject[] CreateClouds(string[] shortTexts, string[] cloudsText, GameObject prefCloud, GameObject parent, float alfa, float PosZ, bool isCarousel3D = false, float itemHeight = -1)
        {
            cloudsCount = cloudsText.Length;
            cloudsObjs = new GameObject[cloudsCount];
            sName = prefCloud.name;
            _alfa = alfa;
            _isCarousel3D = isCarousel3D;
            _shortTexts = shortTexts;

            for (int i = 0; i < cloudsCount; i++)
            {
                cloudsObjs[i] = UnityEngine.Object.Instantiate(prefCloud, Vector3.zero, Quaternion.identity);
                cloudsObjs[i].transform.parent = parent.transform;
                cloudsObjs[i].transform.localPosition = new Vector3(cloudsObjs[i].transform.localPosition.x, cloudsObjs[i].transform.localPosition.y, PosZ);
                // UpdateAnswers parses this numeric suffix back into the cloud's index when it is
                // pressed.
                cloudsObjs[i].name = sName + i;

                // text object
                var TextObj = cloudsObjs[i].transform.Find("textBox");
                Vector2 colliderSize = TextObj.GetComponent<BoxCollider>().size;
                ISunText objTextMesh = UTextCreate.CreateUiTextGO(TextObj.gameObject, "TextMesh");
                objTextMesh.color      = defaultBlackColor;
                objTextMesh.TextContainerSize = colliderSize;
                objTextMesh.FontSize(40, 15);

                // In 3D carousel mode the full text is set but made fully transparent; otherwise
                // the short text is shown with tighter line spacing.
                if (_isCarousel3D)
                {
                    objTextMesh.color = new Color(1, 1, 1, 0);         // скроем этот текст - показывать не будем. 
                    objTextMesh.text = cloudsText[i];
                }
                else
                {
                    objTextMesh.lineSpacing = defaultFontLineSpacing *.8f;       //с отступами у облачков лучше не смотриться
                    objTextMesh.text = _shortTexts[i];
                }

                // With the text and image colliders off, a raycast hits the cloud's root collider,
                // whose name carries the prefab name the press check looks for.
                objTextMesh.transf.parent.GetComponent<BoxCollider>().enabled = false;
                cloudsObjs[i].transform.Find("imageBox").GetComponent<BoxCollider>().enabled = false;

                // ItemAnim.text keeps the full answer text that the press callback sends.
                cloudsObjs[i].GetComponent<ItemAnim>().text = cloudsText[i];
                cloudsObjs[i].GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, _alfa);
            }
            /// to calculate texture
            Transform imgBox = prefCloud.transform.Find("imageBox");
            // In 3D carousel mode the texture is square with side itemHeight when that is
            // positive, otherwise the first cloud's collider size; otherwise it is the prefab
            // image box's collider size.
            if (_isCarousel3D)
            {
                textureSize = itemHeight > 0 ? new Vector2(itemHeight, itemHeight) : cloudsObjs[0].GetComponent<BoxCollider>().size;
            }
            else
            {
                textureSize = _isCarousel3D ? cloudsObjs[0].GetComponent<BoxCollider>().size : imgBox.GetComponent<BoxCollider>().size;
            }

            // This turns off the collider on the prefab's own image box, not on the clouds already
            // made.
            imgBox.GetComponent<BoxCollider>().enabled = false;

            return cloudsObjs;
        }

        /// <summary>
        /// Sets the radius and positions.
        /// </summary>
        /// <param name="vCentreDrag">The v centre drag.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="images">The images.</param>
        /// <param name="choiceSingle">if set to <c>true</c> [choice single].</param>
        /// <param name="anim_speed">The anim_speed.</param>
        /// <param name="bPersp">if set to <c>true</c> [b persp].</param>
        /// <param name="textureHighlighting">The texture highlighting.</param>
        public void SetRadiusAndPositions(Vector2 vCentreDrag, Vector2 radius, Texture2D[] images, bool choiceSingle, float anim_speed,
                                            bool bPersp = false, Texture2D[] textureHighlighting = null)
        {
            vCentr = vCentreDrag;
            _choiceSingle = choiceSingle;

            angleShift = 90;              //сдвиг влево облаков, когда в центре  находится картинка 
            anglePoints = 360 / cloudsCount;
            int index = 0, idCloud = 0;
            // index ends up as the first selected cloud, or cloudsCount when none is selected, and
            // is subtracted from every cloud's position on the ring.
            for (int i = 0; i < cloudsCount; i++)
            {
                if (cloudsObjs[i].GetComponent<ItemAnim>().isSelected == true) break;
                index++;
            }

            // colorTexture Default
            GameObject[] objColor = null;
            GameObject[] objToMask = null;
            string color = string.Empty;
            Vector2[] textureSizes = new Vector2[images.Length];
            // Each image is scaled to the texture height with its aspect kept, e.g. a 400x300
            // image and height 200 give a factor of 0.667 and a size of about 267x200.
            if (bPersp)
            {
                for (int i = 0; i < textureSizes.Length; i++)
                {
                    float scaleTxt = textureSize.y / images[i].height;
                    textureSizes[i] = new Vector2(images[i].width * scaleTxt, textureSize.y);

                }

                /// to set highlighting material to texture
                if (textureHighlighting != null)
                {
                    color = "highlighting";
                    string[] cololors = new string[images.Length];
                    for (int i = 0; i < images.Length; i++) cololors[i] = color;

                    // The highlight textures are destroyed right after the sprite objects are
                    // built from them.
                    objToMask = TaskUtils.CreateTk2dImageObjsFromTextures(gameObject, cololors, textureSizes, textureHighlighting, true, "highlighting");
                    for (int i = 0; i < images.Length; i++) Destroy(textureHighlighting[i]);
                }

                // The cloud sprite takes the image size with a bottom-centre anchor, so it grows
                // upward from the cloud's origin.
                for (int i = 0; i < textureSizes.Length; i++)
                {
                    //дополнительные метрики по границе области
                    cloudsObjs[i].GetComponent<tk2dSlicedSprite>().dimensions = textureSizes[i];
                    cloudsObjs[i].GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.LowerCenter;
                    //линия highlighting
                    if (objToMask != null && objToMask[i] != null)
                    {
                        // The highlight sits at local z 1 under its cloud and is registered as
                        // that cloud's selection outline; SelectEffect(false) starts it
                        // unselected.
                        objToMask[i].transform.parent = cloudsObjs[i].transform;
                        objToMask[i].transform.localPosition = new Vector3(0, 0, 1);

                        var objSprite = objToMask[i].GetComponent<tk2dSlicedSprite>();
                        objSprite.dimensions = textureSizes[i];
                        objSprite.anchor = tk2dBaseSprite.Anchor.LowerCenter;
                        cloudsObjs[i].GetComponent<CircleSprite>().conturSel = objSprite.gameObject;
                    }
                    cloudsObjs[i].GetComponent<CircleSprite>().SelectEffect(false);
                }

                //texture Active vs localized mask
                color = "image";
                string[] cololors1 = new string[images.Length];
                for (int i = 0; i < images.Length; i++) cololors1[i] = color;

                objColor = TaskUtils.CreateTk2dImageObjsFromTextures(gameObject, cololors1, textureSizes, images, true);
                for (int i = 0; i < images.Length; i++) Destroy(images[i]);
            }
            ////////////////////   positionDo 


            for (int i = 0; i < cloudsCount; i++)
            {
                // E.g. with 5 clouds and cloud 2 selected, cloud 0 gets -144, which wraps to 216,
                // and cloud 2 gets 0.
                idCloud = i - index;
                int curAngle = anglePoints * idCloud;
                if (curAngle > 360) curAngle -= 360;
                else if (curAngle < 0) curAngle = 360 + curAngle;
                if (curAngle == 360) curAngle = 0;

                Transform imageBox = cloudsObjs[i].transform.Find("imageBox");
                Transform textBox = cloudsObjs[i].transform.Find("textBox/TextMesh");

                // The text mesh moves under the image box and takes 99% of its collider width, so
                // the text fills the space an image would use.
                if (images[i] == null)                              // only text
                {
                    ISunText objTextMesh = textBox.GetComponent<ISunText>();
                    objTextMesh.transf.SetParent(imageBox);
                    objTextMesh.TextContainerSize = new Vector2(imageBox.GetComponent<BoxCollider>().size.x*.99f, imageBox.GetComponent<BoxCollider>().size.y*1);
                    textBox.parent.GetComponent<BoxCollider>().enabled = false;

                    objTextMesh.canvasOverrideSorting = true;

                }
                else if (bPersp)
                {
                    //текст
                    float shiftText = -cloudsObjs[i].GetComponent<BoxCollider>().size.y / 2 - textBox.parent.GetComponent<BoxCollider>().size.y / 2;
                    textBox.parent.localPosition = new Vector3(0, shiftText, -2);

                    //дополнительные метрики по границе области
                    objColor[i].transform.SetParent(cloudsObjs[i].transform);
                    // Raises the image by half its height so it lines up with the bottom-anchored
                    // cloud sprite.
                    objColor[i].transform.localPosition = new Vector3(0, textureSizes[i].y / 2, -1);

                    tk2dSlicedSprite sprit = objColor[i].GetComponent<tk2dSlicedSprite>();

                    float fScale = .9f;
                    cloudsObjs[i].GetComponent<ItemAnim>().setCircleMotion(curAngle, Vector2.zero, radius.x, radius.y, anim_speed, anglePoints, angleShift, _choiceSingle, .75f, sprit, fScale);
                }
                else
                {
                    //картинка
                    cloudsObjs[i].GetComponent<CircleSprite>().CreateTextureQuad(textureSize, images[i], imageBox.position);

                    cloudsObjs[i].GetComponent<ItemAnim>().setCircleMotion(curAngle, Vector2.zero, radius.x, radius.y, anim_speed, anglePoints, angleShift, _choiceSingle, .4f);
                    //выделение
                    cloudsObjs[i].GetComponent<CircleSprite>().SelectEffect(false);
                }
            }
        }

        /// <summary>
        /// Updates the answers.
        /// </summary>
        /// <param name="posMouse">The pos mouse.</param>
        /// <param name="posDrag">The pos drag.</param>
        /// <returns></returns>
        public bool UpdateAnswers(Vector3 posMouse, Vector3 posDrag)
        {
            // A new press is taken only once the previous one was released and no drag is active;
            // only a hit whose collider name contains the prefab name counts.
            if (InputS.GetMouseButtonDown(0) && !bMouseD && dragCloud == null)
            {
                bMouseD = true;
                RaycastHit hit;
                Physics.Raycast(Camera.main.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                if (hit.collider != null)
                {
                    if (hit.collider.name.IndexOf(sName) > -1)
                    {
                        dragCloud = hit.collider.gameObject;
                        itemAnimSel = dragCloud.GetComponent<ItemAnim>();
                        itemAnimSel.targetPosition = posDrag;

                        dragCloud.GetComponent<tk2dSlicedSprite>().color = new Color(.9f, .9f, .9f, _alfa);

                        //id  твердо
                        idCloudDraged = int.Parse(dragCloud.name.Substring(sName.Length));
                        countDrag = 0;
                        bClick = true;
                        buttonHit = true;
                        if (_choiceSingle)
                        {
                            // In single-choice mode the text is sent at once, prefixed with a
                            // newline and a dash unless in 3D carousel mode.
                            string cloudText = _isCarousel3D ? hit.collider.GetComponent<ItemAnim>().text : "\n- " + hit.collider.GetComponent<ItemAnim>().text;
                            if (OnCloudDownEvent != null) OnCloudDownEvent(cloudText);
                        }
                    }
                }
            }
            else if (InputS.GetMouseButtonUp(0))
            {
                bMouseD = false;
                //выравняем ближайшие
                if (CloudsAnim() == false)
                {
                    if (dragCloud != null)
                    {
 
                        // Multiple choice: a click toggles the cloud's selection.
                        if (!_choiceSingle)
                        {
                                if (!itemAnimSel.isSelected)
                                {
                                    itemAnimSel.isSelected = true;
                                }
                                else
                                {
                                    itemAnimSel.isSelected = false;
                                }
                        }
                        else
                        {
                            // Single choice with no drag: turns the ring so the clicked cloud goes
                            // to 0. E.g. with 5 clouds and cloud 2 clicked, cloud 0 goes to 216,
                            // cloud 1 to 288, cloud 2 to 0 (360 wraps to 0) and cloud 3 to 72.
                            if (!isDragging)
                            {
                                if (iAngle <= 180)
                                    iSign = -1;
                                else
                                    iSign = 1;
                                int newAngle = 0 - idCloudDraged * anglePoints;
                                for (int i = 0; i < cloudsObjs.Length; i++)
                                {
                                    if (newAngle > 360) newAngle -= 360;
                                    else if (newAngle < 0) newAngle = 360 + newAngle;
                                    if (newAngle == 360) newAngle = 0;
                                    cloudsObjs[i].GetComponent<ItemAnim>().angleSign = iSign;
                                    cloudsObjs[i].GetComponent<ItemAnim>().RunAnimToAngle(newAngle);

                                    newAngle += anglePoints;

                                    cloudsObjs[i].GetComponent<ItemAnim>().isSelected = false;
                                    cloudsObjs[i].GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, _alfa);
                                    cloudsObjs[i].GetComponent<CircleSprite>().SelectEffect(false);
                                }
                            }
                        }
                    }
                }
                isDragging = false;
                dragCloud = null;
                // The release callback fires once for each press that hit a cloud, whether or not
                // it was dragged.
                if (buttonHit)
                {
                    buttonHit = false;
                    if (OnCloudUpEvent != null) OnCloudUpEvent(itemAnimSel.idMark);
                }
            }
            // While the button is held, the pointer's angle turns the whole ring, keeping the
            // grabbed cloud under the pointer.
            if (InputS.GetMouseButton(0))
            {
                if (dragCloud != null)
                {
                    //двигаем по кругу
                    Vector2 v0 = new Vector2(posDrag.x + vCentr.x, posDrag.y - vCentr.y);
                    Vector2 v1 = new Vector2(1, 0);
                    int angle = (int)Vector2.Angle(v1, v0);
                    Vector2 v2 = new Vector2(0, 1);
                    if (((int)Vector2.Angle(v2, v0)) > 90)
                        iAngle = 360 - angle;
                    else
                        iAngle = angle;

                    if (angleShift > 0) iAngle += angleShift;
                    if (iAngle >= 360) iAngle -= 360;

                    // On the first held frame the click offset maps the pointer angle onto the
                    // grabbed cloud's current angle, so the ring does not jump.
                    if (bClick)
                    {
                        bClick = false;
                        angleShiftClick = getDiffAngleClick(iAngle);
                        prevAngle = iAngle + angleShiftClick;
                        if (prevAngle >= 360) prevAngle -= 360;
                    }
                    iAngle += angleShiftClick;
                    if (iAngle >= 360) iAngle -= 360;

                    //опред итерации... в другую сторону
                    if (iAngle != prevAngle)
                        countDrag++;
                    int diffA = iAngle - prevAngle;
                    if (diffA < 0)                     //раскручивает в другую сторону
                        iSign = -1;
                    else if (diffA > 0)                //по ходу часов
                        iSign = 1;
                    prevAngle = iAngle;

                    if (countDrag != 0)
                    {
                        isDragging = true;

                        // Each cloud i is set to iAngle - (idCloudDraged - i) * anglePoints,
                        // wrapped into 0 to 360.
                        int newAngle = iAngle - idCloudDraged * anglePoints;
                        //двигаем сразу
                        for (int i = 0; i < cloudsObjs.Length; i++)
                        {
                            if (newAngle > 360) newAngle -= 360;
                            else if (newAngle < 0) newAngle = 360 + newAngle;

                            cloudsObjs[i].GetComponent<ItemAnim>().DragAnimToAngle(newAngle, iSign);
                            newAngle += anglePoints;
                            if (_choiceSingle)
                            {
                                cloudsObjs[i].GetComponent<ItemAnim>().isSelected = false;
                                cloudsObjs[i].GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, _alfa);
                                cloudsObjs[i].GetComponent<CircleSprite>().SelectEffect(false);
                            }
                        }
                        dragCloud.GetComponent<tk2dSlicedSprite>().color = new Color(.9f, .9f, .9f, _alfa);
                        // newAngle here is the grabbed angle plus the whole ring; when it lands on
                        // a grid multiple, the drag count resets.
                        if (newAngle % anglePoints == 0)
                        {
                            countDrag = 0;
                        }
                    }
                }
            }
            return dragCloud == null;
        }

        /// <summary>
        /// Points a hand hint at the next needed action and returns false when nothing remains. The
        /// target is the first correct, unselected answer; in multiple choice with none left, it is
        /// the first selected wrong answer. The front cloud is the one with the smallest world z.
        /// </summary>
        public bool AnimHelper()
        {
            int idCorrect = 0, idCloud = 0;

            // Clouds at z 9999 or more are never picked as front, so idMin then stays 0.
            float maxZ = 9999;
            int idMin = 0;
            int idSelected = -1;
            for (int i = 0; i < cloudsObjs.Length; i++)
            {
                float z = cloudsObjs[i].transform.position.z;
                if (maxZ > z)
                {
                    maxZ = z;
                    idMin = i;
                }

                // task.answers is read by cloud index, so it needs at least one entry per cloud.
                if (idSelected == -1 && task.answers[i].isCorrect && !cloudsObjs[i].GetComponent<ItemAnim>().isSelected)
                {
                    idSelected = i;
                }
            }

            // for multiply task
            if (task.choice == TaskChooseAnswers.Choice.Multiple && idSelected == -1)
            {
                for (int i = 0; i < cloudsObjs.Length; i++)
                {
                    if (!task.answers[i].isCorrect && cloudsObjs[i].GetComponent<ItemAnim>().isSelected)
                    {
                        idSelected = i;
                        break;
                    }
                }
            }

            if (idSelected == -1)
            {
                HandHelper.AnimHelperStop(false);
                return false;
            }
            idCloud = idMin;
            idCorrect = idCloud;

            float clickHeightShift = HandHelper.size.y / 4;
            float minDist = HandHelper.size.y / 2;
            if (task.choice == TaskChooseAnswers.Choice.Multiple)
            {
                Vector3 endPos = cloudsObjs[idSelected].transform.position;
                Vector3 clickPos1 = endPos;
                clickPos1.y -= (minDist);
                HandHelper.Instance.AnimHelper(endPos, Vector3.zero, Vector3.zero, "move1(1.0);click(0.5);", true);
            }
            else
            {
                // In single choice, the hint drags the front cloud toward its neighbour on the
                // shorter way to the target. E.g. with 6 clouds, front 1 and target 5, the steps
                // are 2 against 4, so the neighbour is cloud 0.
                if (idMin != idSelected)
                {
                    int idMove1 = idMin - idSelected;
                    if (idMove1 < 0) idMove1 += cloudsObjs.Length;
                    int idMove2 = idSelected - idMin;
                    if (idMove2 < 0) idMove2 += cloudsObjs.Length;
                    if (idMove1 < idMove2)
                    {
                        idCorrect--;
                        if (idCorrect < 0) idCorrect += cloudsObjs.Length;
                    }
                    else
                    {
                        idCorrect++;
                        if (idCorrect >= cloudsObjs.Length) idCorrect -= cloudsObjs.Length;
                    }
                }
                else
                {
                    // When the target is already in front, the click point is raised by the full
                    // hand height instead of a quarter.
                    clickHeightShift *= 4;
                }
                Vector3 endPos = cloudsObjs[idCorrect].transform.position;
                endPos.y += clickHeightShift;
                Vector3 startPos = cloudsObjs[idCloud].transform.position;
                if (_isCarousel3D)
                {
                    startPos.y += padding;
                    startPos.x -= minDist;
                }

                // The middle point of the hand path is one tenth of the way back from the end
                // point toward the start.
                float diffX = (endPos.x - startPos.x) / 10;
                float diffY = (endPos.y - startPos.y) / 10;
                Vector3 clickPos1 = new Vector3(endPos.x - diffX, endPos.y - diffY, endPos.z);
                HandHelper.Instance.AnimHelper(endPos, startPos, clickPos1, "move1(1.0);down(0.5);move2(1.0);upreal(0.5);move3(1.0);upfake(0.5);", true);
            }
            return true;
        }

        //выравнивание в строку 
        private bool CloudsAnim()
        {
            if (dragCloud != null)
            {
                int newAngle = getNextAnglePoint(iAngle);
                if (newAngle == -1)
                {
                    return false;
                }
                newAngle = newAngle - idCloudDraged * anglePoints;
                for (int i = 0; i < cloudsObjs.Length; i++)
                {
                    if (newAngle > 360) newAngle -= 360;
                    else if (newAngle < 0) newAngle = 360 + newAngle;
                    if (newAngle == 360) newAngle = 0;

                    cloudsObjs[i].GetComponent<ItemAnim>().RunAnimToAngle(newAngle);
                    newAngle += anglePoints;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks grid intervals from 0 in steps of anglePoints. An angle strictly inside one
        /// returns its lower bound when iSign is -1 and its upper bound otherwise. An angle on a
        /// boundary, 0 or 360 returns -1. E.g. with 72 and 100 it returns 144 for iSign 1 and 72
        /// for -1; an angle past the last interval returns 0.
        /// </summary>
        private int getNextAnglePoint(int angle)
        {
            int iAn = 0, leftAngle = 0, newAngle = 0;
            if (angle == 360 || angle == 0) return -1;
            for (int i = 0; i < cloudsObjs.Length; i++)
            {
                leftAngle = iAn;
                iAn += anglePoints;
                if (angle < iAn && angle > leftAngle)
                {
                    if (iSign == -1)
                        newAngle = leftAngle;
                    else
                        newAngle = iAn;
                    break;
                }
                else if (angle == leftAngle || angle == iAn) { newAngle = -1; break; }
            }
            return newAngle;
        }

        /// <summary>
        /// Returns the offset that brings a pointer angle onto the grabbed cloud's angle. E.g.
        /// pointer 300 and cloud 0 give 60, since 300 + 60 wraps to 0; pointer 30 and cloud 0 give
        /// -30.
        /// </summary>
        private int getDiffAngleClick(int angle)
        {
            int thisAngle = itemAnimSel.Angle;
            int diff = angle - thisAngle;
            if (360 - diff < diff)
            {
                diff = 360 - diff;
                return diff;                       //по часовой
            }
            return -diff;                         //против часовой
        }
    }
}
