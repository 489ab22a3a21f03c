/*
 * A clickable rectangular hotspot with a colored strip along its bottom edge. CreateInstance sizes
 * and places it and builds the collider and strip. A click then hands SearchText and SearchRef to
 * the single callback stored by SubscrOnClick, and each call of SubscrOnClick replaces the last.
 */
using UnityEngine;
using System;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Common
{
    public class TextLinkObj : MonoBehaviour
    {
		private Vector2 _size;
		private string searchText = string.Empty;
		private string searchRef = "";
		private int index;
		private BoxCollider bc;
		private Action<string, string> textCallback;

		public Vector2 Size
		{
			get
			{
				return _size;
			}
		}
		public int Index{
            get{
                return index;
			}
            set{
                index = value;
            }
        }
		public string SearchText
		{
			get{ return searchText; }
			set{ searchText = value; }
		}
		public string SearchRef
		{
			get{ return searchRef; }
			set{ searchRef = value; }
		}

		/// <summary>
		/// _size must be set before CreateObj, which sizes both the collider and the strip from it.
		/// </summary>
		public static TextLinkObj CreateInstance(Transform parentTrf, Vector2 size, Vector3 lpos, Color color, string bibleText = "")
		{
			var go = new GameObject("TextLink");
			if (parentTrf != null)
			{
				go.transform.SetParent(parentTrf);
			}
			var tmo = go.AddComponent<TextLinkObj>();
			tmo._size = size;
			tmo.transform.localPosition = lpos;
			tmo.CreateObj(color);
			tmo.SearchText = bibleText;
			return tmo;
		}

		/// <summary>
		/// The strip is a twelfth of the area height: size (120, 24) gives a 120 by 2 quad placed
		/// at y = -12, the collider's bottom edge.
		/// </summary>
		void CreateObj(Color color){
			bc = gameObject.AddComponent<BoxCollider>();
			bc.size = new Vector3(_size.x, _size.y, 1);
			Vector2 partSize = _size;
			partSize.y = _size.y / 12;
			partSize.x *= 1;
			var textLayer = TaskUtils.CreateSpriteQuad((Texture2D)Resources.Load("Textures/primitiv_9s"), partSize);
			textLayer.transform.SetParent(transform);
			textLayer.transform.localPosition = new Vector3(0, -(_size.y / 2), 0);
			textLayer.GetComponent<MeshRenderer>().material.color = color;
        }

		public void SubscrOnClick(Action<string, string> textCallback){
			this.textCallback = textCallback;
		}

		void OnMouseDown(){
			textCallback(searchText, SearchRef);
		}
    }
}
