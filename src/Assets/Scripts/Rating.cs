/*
 * Builds a row of star sprites scaled to fit a given size and shows a rating from 0 to 1 by
 * clipping each star's width, with the last filled star clipped partly. Create builds the object
 * and lays out the stars. RatingValue redraws the stars and notifies one listener. Update turns
 * clicks on the row's collider into values: a tap snaps to the nearest fifth, and a press held
 * past 0.2 seconds follows the pointer continuously. Padding, mainCamera and RayDistance come from
 * the base controller.
 */
using UnityEngine;
using Cyvibex;
using System;
using Cyvibex.Utils;


// Collider for rating or could collider separately
public class Rating : CyvibexController {
    
    Transform _tr;
    BoxCollider _collider;
    float rating;
    int _itemsNum = 5;

    tk2dClippedSprite[] stars;

    Vector2 _size;
    public Vector2 Size {
        get {
            return _size;
        }
    }

    public static Rating Create(Transform pTrfm, Vector2 size, Color borderColor = new Color(), int itemsNum = 5) {

        GameObject go = new GameObject ("Rating");
        Rating r = go.AddComponent<Rating>();
        r.CreateRatingObject(pTrfm, size, borderColor, itemsNum);

        return r;
    }

    void CreateRatingObject(Transform pTrfm, Vector2 size, Color borderColor = new Color(), int itemsNum = 5) {
        
        _tr = transform;
        _tr.SetParent(pTrfm);
        _tr.localPosition = Vector3.zero;

        _size = size;
        _itemsNum = itemsNum;

        rating = 0;

        _collider = _tr.gameObject.AddComponent<BoxCollider>();
        _collider.size = new Vector3(_size.x + padding * 2, _size.y, 2);




        // Stars take their scale from the row height, taking 128 as the star sprite's size. Their
        // spacing is set so the first and last stars touch the row's ends. For example, a 500 by
        // 80 row with 5 stars gives a scale of 0.625, star width 80 and a spacing of 105. A 300 by
        // 80 row does not fit 400 units of stars, so the scale shrinks by 0.75 to 0.46875, giving
        // width 60 and spacing 60.
        float spriteSize = 128;
        GameObject star = (GameObject)Resources.Load("Prefabs/Common/RatingItem");
        float scaleIndexY = _size.y / spriteSize;
        float starX = spriteSize * scaleIndexY;
        float distance = (_size.x - starX) / (_itemsNum - 1);
        if(starX * _itemsNum > _size.x) {
            scaleIndexY *= _size.x / (starX * _itemsNum);
            starX = spriteSize * scaleIndexY;
            distance = (_size.x - starX) / (_itemsNum - 1);
        }
        stars = new tk2dClippedSprite[_itemsNum];
        for (int i = 0; i < _itemsNum; i++) {
            GameObject go = UnityEngine.Object.Instantiate(star, _tr);
            go.transform.localPosition = new Vector3(-_size.x/2 + starX/2 + distance * i, 0, -1);
            go.transform.localScale *= scaleIndexY;
            stars[i] = go.GetComponent<tk2dClippedSprite>();

            // A default Color argument leaves the prefab's border color unchanged.
            if(borderColor != new Color()) {
                go.GetComponentInChildren<tk2dSprite>().color = borderColor;
            }
        }
        
    }


    public float RatingValue {
        get {
            return rating;
        }
        set {
            rating = Mathf.Clamp01(value);

            // The integer part of items times rating gives the number of full stars, and rint is
            // the index of the partly filled one. With 5 stars and 0.5: currVal 2.5, rint 2, frac
            // 0.5, so stars 0 and 1 are full, star 2 is half and 3 and 4 are empty. At 0.4,
            // currVal is 2, so rint 1 is drawn fully. At 0, rint is -1 and every star is cleared.
            float currVal = _itemsNum * rating;
            int rint = Mathf.CeilToInt(currVal) - 1;
            float frac = (currVal == Mathf.FloorToInt(currVal)) ? 1 : currVal - Mathf.FloorToInt(currVal);
            for(int i = 0; i < rint; i++) {
                stars[i].ClipRect = new Rect(0, 0, 1, 1);
            }
            if(0 <= rint && rint < _itemsNum) {
                stars[rint].ClipRect = new Rect(0, 0, frac, 1);
            }
            for(int i = rint + 1; i < _itemsNum; i++) {
                stars[i].ClipRect = new Rect(0, 0, 0, 1);
            }
            if(onChageRatingValue != null) {
                onChageRatingValue(rating);
            }
        }
    }

    Action<float> onChageRatingValue;
    /// <summary>
    /// Replaces any earlier listener instead of adding another; the listener fires on every
    /// assignment, including from taps and drags.
    /// </summary>
    public void OnChangeRatingValue(Action<float> action) {
        onChageRatingValue = action;
    }

    float prevDelta;
    float tapTime;
    void Update() {
        if(_tr == null) {
            return;
        }
        if(InputS.GetMouseButtonDown(0)) {
            RaycastHit hit;
            Ray camRay = mainCamera.ScreenPointToRay (InputS.mousePosition);
            if (Physics.Raycast (camRay, out hit, RayDistance) && hit.collider != null) {
                if(hit.collider == _collider) {
                    float deltaX = mainCamera.ScreenToWorldPoint(InputS.mousePosition).x - (transform.position.x - _size.x/2);
                    // Val is the hit's fraction along the row width, snapped upward to a fifth. A
                    // tap at 0.7 gives 0.8; a tap at or below 0.01 leaves the rating unchanged but
                    // still starts the drag.
                    float val = deltaX / _size.x;
                    if(val > 0.8f) {
                        RatingValue = 1;
                    } else if(val > 0.6f) {
                        RatingValue = 0.8f;
                    } else if(val > 0.4f) {
                        RatingValue = 0.6f;
                    } else if(val > 0.2f) {
                        RatingValue = 0.4f;
                    } else if(val > 0.01f) {
                        RatingValue = 0.2f;
                    } 
                    tapTime = 0;
                    hitToRating = true;
                }
            }



        } else if(InputS.GetMouseButton(0) && hitToRating) {
            tapTime += Time.deltaTime;
            if(tapTime > 0.2f) {
                Vector3 newPos = mainCamera.ScreenToWorldPoint(InputS.mousePosition);
                // After the 0.2 second hold the rating follows the pointer. It is offset by the
                // previous frame's position times the frame time, and the setter clamps
                // out-of-range values.
                float deltaX = (newPos.x - (transform.position.x - _size.x/2)) + prevDelta;
                RatingValue = deltaX / _size.x;

                prevDelta = (prevPos.x - (transform.position.x - _size.x/2)) * Time.deltaTime;

                prevPos = newPos;
            }
        } else if(InputS.GetMouseButtonUp(0)) {
            hitToRating = false;
        }
    }
    Vector3 prevPos;
    bool hitToRating;
}
