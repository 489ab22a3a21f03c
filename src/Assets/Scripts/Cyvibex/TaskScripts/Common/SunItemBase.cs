/*
 * Holds one item's state as a Unity component: id, text, colour, size, mark and selection flags,
 * and a task index. Awake caches the transform and then calls the virtual Init. Subclasses fill in
 * Init and the empty effect hooks. The setters only store values and trigger no visual effect.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
	public class SunItemBase : MonoBehaviour
	{
		#region variables

		protected int itemId;
		private string text;
		protected Color itemColor;
		protected int idMark;
		protected bool isMarked = false;
		protected bool isSelected = false;
		public int taskIdx;
		#endregion variables

		#region unity methods

		protected string tag1 = "";
		protected string tag2 = "";
		private void Awake()
		{
			// The transform is cached before Init so that an overriding Init can already use _tr.
			_tr = transform;
			Init();
		}
		#endregion unity methods

		#region private methods

		/// <summary>
		/// Runs once, from Awake. The base version does nothing; subclasses use it to fetch their
		/// components and to set _size.
		/// </summary>
		protected virtual void Init()
		{
		}

		#endregion private methods

		#region public methods

		protected Vector2 _size;
		public virtual Vector2 Size
		{
			get
			{
				return _size;
			}
			set
			{
				_size = value;
			}
		}

		public int ItemId
		{
			get
			{
				return itemId;
			}
			set
			{
				itemId = value;
			}
		}
		public bool IsMarked
		{
			get
			{
				return isMarked;
			}
			set
			{
				isMarked = value;
			}
		}
		/// <summary>
		/// Setting this only changes the flag and does not call EffectOnSelect, so callers must run
		/// the effect themselves.
		/// </summary>
		public virtual bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
			}
		}
		public string Tag1
		{
			get { return tag1; }
			set { tag1 = value; }
		}

		public Color ItemColor
		{
			get
			{
				return itemColor;
			}
			set
			{
				itemColor = value;
			}
		}
		protected Transform _tr;
		public virtual string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
		/// <summary>
		/// All three hooks are empty here, so an item that does not override them ignores these
		/// calls.
		/// </summary>
		public virtual void SetColorEffect(Color color)
		{
			
		}
		public virtual void EffectOnSelect(bool isSelect)
		{
			
		}
		public virtual void EffectOnPosition(float value)
		{
			
		}
		#endregion public methods
	}
}
