/*
 * Builds an on-screen combination lock from a row (or, in vertical mode, a column) of up to six
 * spinning wheels, each showing a list of point texts. The static Create methods create the game
 * object, fill in defaults for size and colours, and then call CreateObj. CreateObj lays out the
 * background and the wheels, turns the first wheel's frame into a frame and shadow for the whole
 * lock, and gives every point an ItemAnim that stores its text, id and tag. The Select methods
 * search that ItemAnim data and turn a wheel with SetToItemIdx, and Selection joins the selected
 * strings of all wheels.
 */
using System;
using UnityEngine;

using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;

public class CodeLock : CyvibexController 
{
	/// <summary>
	/// Set again in Create, capped at 6, so the field's starting value is overwritten on every
	/// created lock.
	/// </summary>
	int _itemsCount = 2;
	int _itemPointsCount = 2;
	Transform _tr;
	/// <summary>
	/// Filled by CreateObj; index 0 is the only wheel that keeps its frame and can get the light.
	/// </summary>
	WheelAiming[] _items;
	Vector2 _size;
	bool _verticalMode, _equalItemSizes;
	/// <summary>
	/// Put between the wheel strings in Selection, so with wheels showing "1" and "2" and connector
	/// "-" the result is "1-2".
	/// </summary>
	public string selectionConnector = string.Empty;

	/// <summary>
	/// Text is shown on a wheel point; id is what SelectItemPointById matches, and it can differ
	/// from the point's position.
	/// </summary>
	public struct ItemPoint
	{
		public string text;
		public int id;
	}

	public Vector2 Size { get { return _size; } }

	/// <summary>
	/// Fills every wheel with "." texts and ids equal to their position, e.g. 2 wheels of 3 points
	/// each give ids 0,1,2 on both; colours fall back to the defaults.
	/// </summary>
	public static CodeLock Create (Transform  pTrfm, Vector3 lPos, int wheelPointsCount, 
		int lockItemsCount = 2, Vector2 size = new Vector2())
	{
		var itemPoints = new ItemPoint[lockItemsCount][];
		for (int i = 0; i < lockItemsCount; i++)
		{
			itemPoints [i] = new ItemPoint[wheelPointsCount];
			for (int j = 0; j < wheelPointsCount; j++)
			{
				itemPoints [i] [j].text = ".";
				itemPoints [i] [j].id = j;
			}
		}
		return CodeLock.Create(pTrfm, lPos, itemPoints, size);
	}

	/// <summary>
	/// Arguments left at their all-zero value mean "use the default", so an explicitly transparent
	/// black colour or a zero size also gets the default.
	/// </summary>
	public static CodeLock Create(Transform pTrfm, Vector3 lPos, ItemPoint[][] itemPoints, 
		Vector2 size = new Vector2(), Color textColor = new Color(), Color frameColor = new Color(), 
		bool verticalMode = false, bool isLight = true, Material wheelMat = null)
	{
		GameObject obj = new GameObject("CodeLockObject");
		obj.transform.SetParent(pTrfm);
		obj.transform.localPosition = lPos;

		CodeLock lockObj = obj.AddComponent<CodeLock>();
		lockObj._tr = obj.transform;

		// Default size is screen-based, e.g. with ScreenWidth 20 and padding 1 the lock is 19 by
		// 9.
		lockObj._size = size == new Vector2() ? new Vector2(CyvibexController.ScreenWidth - padding, ScreenWidth/2f - padding) : size;
		lockObj._itemsCount = Mathf.Min(itemPoints.Length, 6);
		// The point count of the first wheel is the one SelectItemPointByNum checks against.
		lockObj._itemPointsCount = itemPoints[0].Length;
		lockObj._verticalMode = verticalMode;
		Color tColor = textColor == new Color() ? ColorUtils.cyvibexColors[CyvibexColors.TextDefault] : textColor;
		Color frColor = frameColor == new Color() ? ColorUtils.cyvibexColors[CyvibexColors.White] : frameColor;
		lockObj.CreateObj(itemPoints, wheelMat, isLight, tColor, frColor); 

		return lockObj;
	}

	private void CreateObj(ItemPoint[][] itemPoints, Material wheelMat, bool withLight, Color textColor, Color frameColor)
	{
        if (itemPoints == null || itemPoints.Length == 0)
        {
            return;
        }

		// Background quad is two units larger than the lock in each direction.
		GameObject qObj = TaskUtils.CreateSpriteQuad(null, new Vector2(_size.x + 2.0f, _size.y + 2.0f));
		qObj.name = "Background";
		qObj.transform.SetParent(_tr);
		qObj.transform.localPosition = new Vector3(0.0f,0.0f,-0.1f);
		Material mat = qObj.GetComponent<Renderer>().material;
		// Frame colour is halved in red, green and blue while alpha is kept.
		mat.SetColor("_Color", frameColor == new Color() ? 
			ColorUtils.cyvibexColors[CyvibexColors.Black] : frameColor*(Color)new Vector4(0.5f,0.5f,0.5f,1.0f));

		_items = new WheelAiming[_itemsCount];
		float padAdj = padding / 9.0f;
		// Each wheel's y scale is its half-length along the lock, e.g. horizontal 19 by 9 with 2
		// wheels and padding 1: 19/2/2 - 0.111 = 4.639, and x and z take the lock's height of 9.
		Vector3 scale = _verticalMode ? new Vector3(_size.x, _size.y / _itemsCount /2 - padAdj, _size.x) : new Vector3(_size.y, _size.x / _itemsCount /2 - padAdj, _size.y);
		if (wheelMat == null)
			wheelMat = Resources.Load("Materials/LineMeter3") as Material;
		Vector3 itemRotation = new Vector3(0, 0, _verticalMode ? 0f : 90f);

		// Places the first wheel one half-extent in from the edge; with the numbers above, pos0 =
		// -9.5 + 4.639 = -4.861 and the step of 2*4.639 + 2.5*0.111 = 9.556 puts the second wheel
		// at 4.694.
		float pos0 = _verticalMode ? ((_size.y/2 - 2*scale.y/2)) : ((-_size.x/2 + 2*scale.y/2));
		for (int i = 0; i < _itemsCount; i++)
		{
			_items[i] = WheelAiming.CreateNewInstance("CodeLockItem" + i, _tr, scale, itemRotation, (i==0 ? withLight : false), false, wheelMat, false);
			_items[i].IsFadeEffect = true;
			if (_verticalMode)
				_items[i].transform.localPosition = new Vector3(0, pos0 - (2*scale.y + 2.5f*padAdj)*i, 0);
			else
				_items[i].transform.localPosition = new Vector3(pos0+(2*scale.y + 2.5f*padAdj)*i,  0,0);
			string[] texts = new string[itemPoints[i].Length];
			// Stays true only while every text on this wheel is at most one character; used below
			// to align longer texts.
			bool itemTextStrLength_1 = true;
			for (int j = 0; j < itemPoints[i].Length; j++)
			{
				texts[j] = itemPoints[i][j].text;
				if (itemTextStrLength_1 && texts[j].Length > 1)
					itemTextStrLength_1 = false;
			}
			_items[i].CreatePointsW(itemPoints[i].Length, texts, textColor);

            // The first wheel's frame is moved under the lock and resized to enclose all wheels;
            // the frames of the other wheels are hidden.
            if (i == 0)
            {
                _items[i].WheelFrameSpriteName = "codelockFrame";
                _items[i].trWheelFrame.transform.SetParent(_tr);
				_items[i].trWheelFrame.transform.localPosition = new Vector3(0.3f*padding, -0.3f*padding, -0.5f*(_verticalMode ? _size.x : _size.y));
                // Takes the first sliced sprite found under the lock, which is expected to be the
                // frame just reparented.
                tk2dSlicedSprite frame = GetComponentInChildren<tk2dSlicedSprite>();
                frame.SetBorder(0.5f, 0.5f, 0.5f, 0.5f);
				frame.dimensions = new Vector2(_size.x + 2.8f*padding, _size.y + 4f*padding);
                frame.color = frameColor;

                // The shadow is a copy of the frame at 10% of its colour and alpha 0.52, shifted
                // right by 0.75 padding and down by one padding.
                var frameShadow = UnityEngine.Object.Instantiate(frame.gameObject);
                frameShadow.transform.SetParent(frame.transform.parent);
                var shadowSprite = frameShadow.GetComponent<tk2dSlicedSprite>();
                shadowSprite.color = new Color(0.1f * frameColor.r, 0.1f * frameColor.g, 0.1f * frameColor.b, 0.52f);

                var framePos = frame.transform.localPosition;
                framePos.x += 0.75f*padding;
                framePos.y -= padding;
                framePos.z = 0f;
                shadowSprite.transform.localPosition = framePos;
            }
            else
            {
                _items[i].trWheelFrame.GetComponent<MeshRenderer>().enabled = false;
            }


			// Each point loses its button and image and gets an ItemAnim; its tag is
			// "wheel_point", e.g. "1_3" for point 3 on wheel 1.
			for (int item = 0; item < _items[i].Points.Length; item++)
			{
				Destroy(_items[i].Points[item].GetComponent<PointButton>());
				Destroy(_items[i].Points[item].GetComponentInChildren<UnityEngine.UI.Image>().gameObject);
				ItemAnim itemAnim = _items[i].Points[item].AddComponent<ItemAnim>();
				ISunText sunText = _items[i].Points[item].GetComponentInChildren<ISunText>();

				// Текст в барабанах может иметь ограничения по размеру, у замка он ограничивается шириной
				// барабана, чтобы текст не накладывался на соседние.
				if (_verticalMode)
					sunText.TextContainerSize = new Vector2(4*scale.x/(_items[i].Points.Length + 1), 2*scale.y);
				sunText.FontSize(60, 18);
				sunText.color = itemAnim.itemColor = textColor;
				itemAnim.itemId = itemPoints[i][item].id;
				itemAnim.text = itemPoints[i][item].text;
				itemAnim.tag1 = i.ToString() + "_" + item.ToString();

				// Horizontal locks with multi-character texts align the first wheel right and the
				// last wheel left; with a single wheel only the first branch applies.
				if (i == 0 && !itemTextStrLength_1 && !_verticalMode)
					sunText.alignment = TextAnchor.MiddleRight;
				else if (i == _itemsCount - 1 && !itemTextStrLength_1 && !_verticalMode)
					sunText.alignment = TextAnchor.MiddleLeft;
			}
        }
	}

	/// <summary>
	/// Functions using for dynamical change texts in items. For using in onStep() i.e.
	/// for changing it in run-time.
	/// </summary>
	public void SetItemTexts(int itemNum, string[] texts)
	{
		// Ids become positions, so after this call SelectItemPointById and SelectItemPointByNum
		// agree for this wheel.
		ItemPoint[] itemPoints = new ItemPoint[texts.Length];
		for (int i = 0; i < texts.Length; i++)
		{
			itemPoints[i].text = texts[i];
			itemPoints[i].id = i;
		}
		SetItemTexts(itemNum, itemPoints);
	}

	public void SetItemTexts(int itemNum, ItemPoint[] itemPoints)
	{
		// Does nothing when the wheel index is too large or too few points are given; extra
		// entries are ignored.
		if (itemNum >= _items.Length || itemPoints.Length < _items[itemNum].Points.Length) return;
		for (int i = 0; i < _items[itemNum].Points.Length; i++)
		{
			// Updates the wheel's string list, the shown text and the ItemAnim together, so later
			// searches by text or id see the new values; tags stay as they were created.
			_items[itemNum]._pointsString[i] = itemPoints[i].text;
			_items[itemNum].Points[i].GetComponentInChildren<ISunText>().text = itemPoints[i].text;
			ItemAnim itemAnim = _items[itemNum].Points[i].GetComponentInChildren<ItemAnim>();
			itemAnim.text = itemPoints[i].text;
			itemAnim.itemId = itemPoints[i].id;
		}
	}

	/// <summary>
	/// Select barrel item datapoint idx on compare text in this item
	/// </summary>
	/// <param name="itemNum">Item number.</param>
    /// <param name="pointText">Point text.</param>
    public void SelectItemPointByText(int itemNum, string pointText)
    {
        if (itemNum >= _items.Length) 
        {
            return;
        }

        // Stops at the first match; if no text matches, the wheel keeps its position.
        for (int i = 0; i < _items[itemNum].Points.Length; i++) 
        {
            if (_items[itemNum].Points[i].GetComponent<ItemAnim>().text == pointText) 
            {
                _items[itemNum].SetToItemIdx(i);
                return;
            }
        }
    }

    /// <summary>
    /// Tags are fixed when the lock is created, so "0_2" always finds the point at position 2 on
    /// wheel 0.
    /// </summary>
    public void SelectItemPointByTag(int itemNum, string pointTag)
    {
		if (itemNum >= _items.Length) return;
		for (int i = 0; i < _items[itemNum].Points.Length; i++)
		{
			if (_items[itemNum].Points[i].GetComponent<ItemAnim>().tag1 == pointTag)
			{
				_items[itemNum].SetToItemIdx(i);
				return;
			}
		}
	}

	public void SelectItemPointById(int itemNum, int id)
	{
		if (itemNum >= _items.Length) return;
		for (int i = 0; i < _items[itemNum].Points.Length; i++)
		{
			if (_items[itemNum].Points[i].GetComponent<ItemAnim>().itemId == id)
			{
				_items[itemNum].SetToItemIdx(i);
				return;
			}
		}
	}

	public void SelectItemPointByNum(int itemNum, int pointNum)
	{
		// The point index is checked against the first wheel's count, not this wheel's.
		if (itemNum >= _items.Length || pointNum >= _itemPointsCount) return;
		_items[itemNum].SetToItemIdx(pointNum); 

	}

	public string GetItemSelectedText(int itemNum)
	{
		// Returns null for a wheel index past the end.
		if (itemNum >= _items.Length) return null;
		return _items[itemNum].strSelected;
	}

	public string Selection
	{
		get 
		{	
			string res = _items[0].strSelected;
			for (int i = 1; i < _itemsCount; i++)
				 res += selectionConnector + _items[i].strSelected;
			// Any TextUtils.spaceNewLine occurrences in the shown texts are removed from the
			// joined result.
			res = res.Replace(Cyvibex.Utils.TextUtils.spaceNewLine + "", "");
			return res;
		}
	}

	public bool EqualItemSizes
	{
		get
		{
			return _equalItemSizes;
		}

		// Setting true applies the shared size at once; setting false leaves the current sizes as
		// they are.
		set
		{
			_equalItemSizes = value;
			if (_equalItemSizes)
			{
				SetEqualItemSizes();
			}
		}
	}

	void SetEqualItemSizes()
	{
		// Starting at 100 caps the result, e.g. points sized 120, 80 and 90 all become 80, while
		// points all above 100 become 100.
		int minFontSize = 100;
		for (int i = 0; i < _items.Length; i++)
		{
			for (int j = 0; j < _items[i].Points.Length; j++)
			{
				ISunText temp = _items[i].Points[j].GetComponentInChildren<ISunText>();
				if (temp.fontSize < minFontSize)
				{
					minFontSize = (int)temp.fontSize;
				}
			}
		}

		for (int i = 0; i < _items.Length; i++)
		{
			for (int j = 0; j < _items[i].Points.Length; j++)
			{
				_items[i].Points[j].GetComponentInChildren<ISunText>().FontSize(minFontSize);
			}
		}
	}

	/// <summary>
	/// Subscribes the on selection. arg - item number of selected item
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void SubscribeOnSelection(Action <int> callback)
	{
		// The same callback is added to every wheel, so it fires whichever wheel changes.
		for (int i = 0; i < _items.Length; i++)
			_items[i].SubscribeOnSelectItem(callback);
	}

	public void EnableItem(int itemNum, bool enable)
	{
		// Disabling pauses the wheel, enabling resumes it.
		_items[itemNum].SetPauseWheel(!enable);
	}
}

/// <summary>
/// Holds a single public colour on a game object.
/// </summary>
public class itemColor : MonoBehaviour
{
  public Color uColor;
}
