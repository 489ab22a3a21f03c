/*
 * Builds and lays out one chat bubble in a Unity scene: a text message, an image (a texture or a
 * ready sprite), or a centred utility notice. The factory methods create a GameObject, set type,
 * direction and view width, then call Message. Message measures the text, date and sender labels,
 * creates or resizes the bubble sprite and places it right for outgoing or left for incoming. It
 * also adds the highlight strip, widens the click collider and adds the tail and sender avatar.
 * The backing DBMessage holds text, edit count and timestamps; Caption edits it and re-runs
 * Message.
 */
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using UnityEngine;

namespace Cyvibex.Handlers
{
  public class ChatMessage : CyvibexController
  {

    public enum Direction
    {
      Out,
      In
    }

    public enum Type
    {
      Text,
      Image,
      Link,
      Choose,
      Utility
    }

    readonly int messageFontSize = 20;

    readonly int dateFontSize = 12;

    public DBMessage dbm
    {
      get
      {
        return _dbm;
      }
      set
      {
        // A null value is replaced with an empty message for DBChat.currentRoom, so once assigned,
        // later reads of dbm fields need no null check.
        _dbm = value == null ? new DBMessage(DBChat.currentRoom.Id, "") : value;
      }
    }

    public DateTime UpdatedAt
    {
      get
      {
        // Stored ticks carry the server offset, which is subtracted before conversion to local
        // time; a stored value of zero or less gives tick 0, treated as UTC and converted.
        return new DateTime(dbm.updated_at > 0 ? dbm.updated_at - FirebaseAuthUtils.ServerTimeOffset : 0).ToLocalTime();
      }
      set
      {
        // Inverse of the getter: UTC ticks plus the server offset, so setting then getting returns
        // the same local time.
        dbm.updated_at = value.ToUniversalTime().Ticks + FirebaseAuthUtils.ServerTimeOffset;
      }
    }

    public DateTime CreatedAt
    {
      get
      {
        return new DateTime(dbm.created_at > 0 ? dbm.created_at - FirebaseAuthUtils.ServerTimeOffset : 0).ToLocalTime();
      }
    }

    Color textColor = ColorUtils.cyvibexColors[CyvibexColors.White];

    DBMessage _dbm;

    Type _type;
    string _id;

    bool _removable = true;

    Direction _direction;

    /// <summary>
    /// Kept at ScreenWidth unless a factory receives a width above 40.
    /// </summary>
    float _viewWidth = ScreenWidth;

    Vector2 _msgSize;

    /// <summary>
    /// Always 0.75 of the view width, e.g. 800 gives 600; text wraps and images scale down to it.
    /// </summary>
    float messageMaxWidth;

    public string from = string.Empty;

    ISunText t;
    ISunText dt;
    ISunText ft;
    SunSprite bubble;
    SunSprite highlight;
    SunSprite icon;
    SunSprite tail;

    ButtonS bs;

    public Type MessageType
    {
      get { return _type; }
    }

    public string Id
    {
      get { return _id; }
      set
      {
        _id = value;
        if (bs != null)
          bs.gameObject.name = _id;
      }
    }

    bool _highlighted;

    static Vector2 tailSize = new Vector2(30, 15);

    public bool Output
    {
      get { return _direction == Direction.Out; }
    }

    public Vector2 Size
    {
      get { return _msgSize; }
      set
      {
        // The bubble is centre-anchored, so moving it by half the width change keeps its right
        // edge in place: shrinking 200 to 100 gives dx 100 and moves the centre +50.
        float dx = _msgSize.x - value.x;
        _msgSize = value;
        Vector3 pos = bubble.transform.localPosition;
        pos.x = pos.x + (dx / 2.0f);
        bubble.transform.localPosition = pos;
        if (_type == Type.Text || _type == Type.Utility)
          bubble.Size = _msgSize;
      }
    }

    public bool Removable
    {
      get { return _removable; }
    }

    public int Modified
    {
      get { return dbm.edited; }
    }

    public string Caption
    {
      get
      {
        return dbm.text;
      }
      set
      {
        // Only text messages accept edits, and only when the text differs; the edit count and
        // timestamp change before Message runs, so the date label is rebuilt with the edited
        // prefix.
        if (_type == Type.Text && dbm.text != value)
        {
          dbm.edited++;
          dbm.text = value;
          UpdatedAt = System.DateTime.Now;
          Message(value);
        }
      }
    }

    public UnityEngine.Color FromTextColor
    {
      set
      {
        if (ft != null)
          ft.color = value;
        if (icon != null)
          icon.Color = value;
      }
    }

    public UnityEngine.Color MessageColor
    {
      set
      {
        // Only text bubbles are recoloured, and the tail follows so it matches the bubble.
        if (_type == Type.Text && bubble != null)
        {
          bubble.Color = value;
          if (tail != null)
            tail.Color = value;
        }
      }
    }

    public UnityEngine.Vector3 bubblePos
    {
      get { return bubble.transform.localPosition; }
    }

    public bool EnableIcon
    {
      set
      {
        if (icon != null)
        {
          // Hidden by scaling to nearZeroVector rather than deactivating; hiding also shrinks the
          // sender label, but showing does not restore it.
          icon.transform.localScale = value ? Vector3.one : nearZeroVector;
          if (ft != null && !value)
            ft.transf.localScale = nearZeroVector;
        }
      }
    }

    public bool ShowFrom
    {
      set
      {
      }
    }

    public bool ShowTail
    {
      set
      {
        tail.gameObject.SetActive(value);
      }
    }

    public bool Highlighted
    {
      get { return _highlighted; }
      set
      {
        _highlighted = value;
        if (highlight != null)
        {
          // Highlight is white at alpha 0.55 when on, fully transparent when off.
          highlight.Color = value ? new Color(1f, 1f, 1f, 0.55f) : new Color(1f, 1f, 1f, 0f);
        }
      }
    }

    /// <summary>
    /// The type comes from the object's runtime type: exactly string gives Text, Texture2D or
    /// SunSprite gives Image, and anything else returns null.
    /// </summary>
    public static ChatMessage CreateMessage(object obj, Direction dir, string id, DBMessage dbm = null, float viewWidth = 0, string from = null, bool withIcon = false, Action<string> callback = null)
    {
      ChatMessage m = new GameObject("Message_" + id).AddComponent<ChatMessage>();

      if (obj.GetType() == typeof(string))
        m._type = Type.Text;
      else if (obj is Texture2D || obj is SunSprite)
        m._type = Type.Image;
      else
        return null;

      m._direction = dir;
      m._id = id;
      if (viewWidth > 40.0f)
        m._viewWidth = viewWidth;
      m.messageMaxWidth = 0.75f * m._viewWidth;
      m.from = from;
      // Must precede Message, which writes dbm.text and reads its timestamps and edit count.
      m.dbm = dbm;

      m.Message(obj);

      // The button goes on the bubble, so it can only be added after Message has created the
      // bubble; its GameObject name tracks the Id setter.
      m.bs = m.bubble.gameObject.AddComponent<ButtonS>();
      m.bs.SetNotScaleOnClick = true;

      m.bs.gameObject.name = m._id;

      m.bs.SubscribeOnButtonClick(callback);
      // A long press toggles the highlight on and off.
      m.bs.SubscribeOnButtonLongClick(new Action<string>((s) =>
      {
        m.Highlighted = !m._highlighted;
      }));

      return m;
    }

    /// <summary>
    /// Lays out text like a message, then overrides colours, centres the text, forces the size to
    /// half the view width by 25, recentres the bubble at x = 0 and hides the tail. from stays
    /// empty, so no sender label or avatar appears.
    /// </summary>
    public static ChatMessage CreateUtilityBubble(string msg, float viewWidth = 0)
    {
      ChatMessage m = new GameObject("utility").AddComponent<ChatMessage>();
      m._type = Type.Utility;

      if (viewWidth > 40.0f)
        m._viewWidth = viewWidth;
      m.messageMaxWidth = 0.75f * m._viewWidth;

      // Passing a room id here avoids the setter's fallback to the current room.
      m.dbm = new DBMessage("utility", "");

      m.Message(msg);
      m.t.color = ColorUtils.cyvibexColors[CyvibexColors.DarkBrown];
      m.bubble.Color = ColorUtils.cyvibexColors[CyvibexColors.BrownTransp];

      m.t.alignment = TextAnchor.MiddleCenter;

      m.Size = new Vector2(0.5f * m._viewWidth, 25);

      Vector3 pos = m.bubble.transform.localPosition;
      pos.x = (0f);
      m.bubble.transform.localPosition = pos;

      m.ShowTail = false;

      return m;
    }

    /// <summary>
    /// Dispatches on the exact runtime type; the text branch reuses existing labels and sprites, so
    /// it can run again when Caption changes.
    /// </summary>
    private void Message(object obj)
    {
      System.Type objType = obj.GetType();
      if (objType == typeof(string))
      {
        if (t == null)
        {
          t = UTextCreate.CreateUiTextGO(gameObject, "Text", true);
        }

        // The text is measured first in a max-width box so it wraps there, then the box shrinks to
        // the preferred width clamped to 40..max: with max 600, preferred 120 stays 120 and 900
        // becomes 600.
        t.TextContainerSize = new Vector2(messageMaxWidth, 60);
        t.FontSize(messageFontSize);
        t.alignment = TextAnchor.UpperLeft;
        t.NotBoxColliderForAllTextOnTextLink = true;
        t.text = dbm.text = (string)obj;
        t.TextContainerSize = new Vector2(Mathf.Clamp(t.preferredWidth, 40, messageMaxWidth), t.preferredHeight);
        t.color = textColor;

        // Sender label is created once, only for incoming messages with a non-empty sender, and
        // the text box widens if the name is wider.
        if (ft == null && !string.IsNullOrEmpty(from) && !Output)
        {
          ft = UTextCreate.CreateUiTextGO(gameObject, "From", false);
          ft.TextContainerSize = new Vector2(messageMaxWidth, 40);
          ft.alignment = TextAnchor.UpperLeft;
          ft.FontSize(dateFontSize + 4);
          ft.color = textColor * new Color(1.0f, 1.0f, 1.0f, 0.7f);
          ft.text = from;
          ft.TextContainerSize = new Vector2(ft.preferredWidth, ft.preferredHeight);
          if (ft.TextContainerSize.x > t.TextContainerSize.x)
          {
            t.TextContainerSize = new Vector2(ft.TextContainerSize.x, t.TextContainerSize.y);
          }
        }
        if (dt == null)
        {
          dt = UTextCreate.CreateUiTextGO(gameObject, "Date", false);
        }
        float offset = 0f;
        // The date label is filled only when updated_at is positive; otherwise it exists but keeps
        // its default size.
        if (dbm.updated_at > 0)
        {

          dt.TextContainerSize = new Vector2(t.TextContainerSize.x, 40);
          dt.alignment = TextAnchor.LowerRight;
          dt.FontSize(dateFontSize);
          dt.text = UpdatedAt.ToString("t", Localization.currentCultureInfo);
          if (dbm.edited > 0)
          {
            // Edited messages read as the translated "edited", then "today" when the day-of-year
            // matches now or else the month/day pattern, then the time.
            dt.text = Localization.Translate("edited") + " " + (UpdatedAt.DayOfYear == DateTime.Now.DayOfYear ? Localization.Translate("today") : UpdatedAt.ToString("m", Localization.currentCultureInfo)) + " " + dt.text;
          }

          float fw = dt.preferredWidth;
          // Bounds of the last character; if it ends far enough left that the date fits beside it,
          // the bubble height is cut by 0.8 of the date height so the date shares the last line.
          var bounds = (t != null && t.text.Length > 1) ? t.GetPhraseBounds(t.text.Length-1,t.text.Length-1) : new Bounds();

          if (bounds.max.x + fw + padding < t.TextContainerSize.x / 2.0f)
            offset = 0.8f * dt.preferredHeight;

          dt.TextContainerSize = new Vector2(dt.preferredWidth, dt.preferredHeight);
          dt.color = textColor * new Color(1.0f, 1.0f, 1.0f, 0.7f);
          // The text box is at least as wide as the date, so the date never overflows the bubble.
          t.TextContainerSize = new Vector2(Mathf.Clamp(t.preferredWidth, dt.preferredWidth, messageMaxWidth), t.preferredHeight);
          dt.TextContainerSize = new Vector2(t.TextContainerSize.x, dt.preferredHeight);
        }

        // M is the minimum bubble height. With text 30, date 16, no offset and padding 10, H1 is
        // 57; with text 20, date 12, offset 9.6, H1 is 33.4 and is raised to 45.
        float M = 45.0f;
        float H1 = t.TextContainerSize.y + dt.TextContainerSize.y - offset + 1.1f * padding;
        float ovY = 0f;
        if (ft != null)
        {
          // Half the sender label height is added to the bubble and later pushes the text down
          // below the name.
          ovY = ft.TextContainerSize.y / 2.0f;
          H1 +=  ovY;
          _msgSize = new Vector2(Mathf.Max(t.TextContainerSize.x,ft.TextContainerSize.x + padding) + padding, H1 < M ? M : H1);
          t.TextContainerSize = new Vector2(_msgSize.x - padding, t.preferredHeight);
          dt.TextContainerSize = new Vector2(t.TextContainerSize.x, dt.preferredHeight);
        }
        else
          _msgSize = new Vector2(t.TextContainerSize.x + padding, H1 < M ? M : H1);

        if (bubble == null)
          bubble = SunSprite.CreateSpriteFromCollection("MessageBubble", transform, _msgSize, "ButtonIconCollection", "circleR40", true, false, 0.5f, 0.3f, TaskUtils.Anchor.MiddleCenter);
        else
          bubble.Size = _msgSize;
        // Outgoing bubbles are yellow, incoming use a fixed dark hex colour.
        bubble.Color = _direction == Direction.Out ? ColorUtils.cyvibexColors[CyvibexColors.Yellow] : ColorUtils.HexToColor("544940");

        t.transf.SetParent(bubble.transform);
        // Text sits at the top of the bubble and the date at the bottom, both as children so they
        // move with it.
        t.transf.localPosition = new Vector3(0, _msgSize.y / 2.0f - (t.TextContainerSize.y / 2.0f) - 0.65f * padding - ovY, -0.1f);

        dt.transf.SetParent(bubble.transform);
        dt.transf.localPosition = new Vector3(0, -_msgSize.y / 2.0f + dt.TextContainerSize.y / 2.0f + 0.3f * padding, 0);

        if (ft != null)
        {
          ft.transf.SetParent(bubble.transform);
          ft.transf.localPosition = new Vector3((-_msgSize.x + ft.preferredWidth + padding) / 2.0f, _msgSize.y / 2.0f - (ft.TextContainerSize.y / 2.0f) - 0.1f * padding, 0);
        }

        // With view 800, bubble 300 and padding 10, boundsX is 240, so an outgoing bubble's right
        // edge sits padding away from the view edge.
        float boundsX = _viewWidth / 2.0f - Size.x / 2.0f - padding;
        bubble.transform.localPosition = new Vector3(Output ? boundsX : -boundsX, 0, -1.0f);

        t.text = dbm.text;

        if (highlight == null)
        {
          // The highlight spans the full view width and is slightly taller than the bubble,
          // marking the whole row.
          highlight = SunSprite.CreateSpriteFromCollection("MessageHightlight", transform, new Vector2(_viewWidth, _msgSize.y + padding / 2f), "ButtonIconCollection", "square16x16", false, false, 0f, 1f, TaskUtils.Anchor.MiddleCenter);
        }

        highlight.Color = Color.clear;
        highlight.transform.localPosition = new Vector3(0, 0, -0.5f);

        BoxCollider coll = bubble.GetComponent<BoxCollider>();

        // Assumes a BoxCollider on the bubble; it is stretched to the view width and centred back
        // on the row, so a tap anywhere on the row hits the button.
        coll.size = new Vector3(_viewWidth, coll.size.y, coll.size.z);
        coll.center = new Vector3(-bubble.transform.localPosition.x, 0, 0);

        if (tail == null)
          tail = SunSprite.CreateSpriteFromCollection("Tail", bubble.transform, tailSize, "ButtonIconCollection", "bubbleTail", false, false);

        tail.Color = bubble.Color;
        // The tail goes at the lower-right corner rotated 225° for outgoing, or lower-left rotated
        // 135° for incoming.
        tail.transform.localPosition = new Vector3((bubble.Size.x / 2.0f - 0.485f * padding) * (_direction == Direction.Out ? 1 : -1), -bubble.Size.y / 2.0f + 0.485f * padding, 0.1f);
        tail.transform.eulerAngles = new Vector3(0, 0, 180 + 45 * (_direction == Direction.Out ? 1 : -1));

      }
      else if (objType == typeof(Texture2D))
      {
        Texture2D ph = (Texture2D)obj;
        // Wide images are scaled to the max width: 1200 wide with max 600 gives k 0.5; narrower
        // images keep their size.
        float k = ph.width > messageMaxWidth ? messageMaxWidth / ph.width : 1.0f;
        Vector2 s = new Vector2(ph.width, ph.height) * k;

        if (bubble == null)
          bubble = SunSprite.CreateSpriteFromTexture("Image", transform, s, ph, true);

        float boundsX = _viewWidth / 2.0f - bubble.Size.x / 2.0f - padding;
        bubble.transform.localPosition = new Vector3(Output ? boundsX : -boundsX, 0, -1.0f);

        _msgSize = s;
      }
      else if (objType == typeof(SunSprite))
      {
        // A supplied sprite becomes the bubble itself and is reparented under this message.
        bubble = (SunSprite)obj;
        float boundsX = _viewWidth / 2.0f - bubble.Size.x / 2.0f - padding;
        bubble.transform.SetParent(transform);
        bubble.transform.localPosition = new Vector3(Output ? boundsX : -boundsX, 0, -1.0f);
        _msgSize = bubble.Size;
      }

      // The avatar sits left of the bubble, bottom-aligned, and the bubble shifts right by icon
      // width plus half the padding: 45 and 10 give 50.
      if (!string.IsNullOrEmpty(from) && !Output)
      {
        if (icon == null)
          icon = CreateAvatarIcon(from, new Vector2(45f, 45f));
        icon.transform.SetParent(bubble.transform);
        icon.transform.localPosition = new Vector3(-(bubble.Size.x + icon.Size.x + padding) / 2f, (-bubble.Size.y + icon.Size.y) / 2f, 0);

        bubble.transform.localPosition = bubble.transform.localPosition + new Vector3(icon.Size.x + padding / 2.0f, 0f, 0f);
      }
    }

    /// <summary>
    /// Builds a grey circle with initials, parented to objectsTrf until Message reparents it. A
    /// name splitting into several parts on space, underscore or dot gives the first letters of the
    /// first two ("ab_cd" gives "AC"); otherwise it gives the first two characters ("xyz" gives
    /// "XY").
    /// </summary>
    private static SunSprite CreateAvatarIcon(string name, Vector2 size)
    {
      SunSprite sp = SunSprite.CreateSpriteFromCollection("Icon", CyvibexController.objectsTrf, size, "ButtonIconCollection", "circleR40", false, false, 0f, 1f, TaskUtils.Anchor.MiddleCenter);
      sp.Color = ColorUtils.cyvibexColors[CyvibexColors.WarmGray];

      ISunText t = UTextCreate.CreateUiTextGO(sp.gameObject, "Text", true);
      t.TextContainerSize = size;
      t.color = Color.white;
      t.FontSize(23f);

      string[] c = name.Split(new char[] { ' ', '_', '.' }, StringSplitOptions.RemoveEmptyEntries);

      if (c.Length > 1)
      {
        t.text = UnityExtension.ToUpperS(c[0].Substring(0, 1) + c[1].Substring(0, 1));
      }
      else
      {
        t.text = UnityExtension.ToUpperS(name.Substring(0, name.Length >= 2 ? 2 : name.Length));
      }

      return sp;
    }
  }
}
