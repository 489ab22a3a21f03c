/*
 * Runs one chat conversation screen on top of ChatView, keeping messagesList as the ordered stack
 * of message bubbles and date bubbles laid out downward from the top of a scroll area. AddMessage
 * appends at the bottom and InsertOnTop prepends older history; RemoveMessage and EditMessage
 * resize the stack in place. All four keep contentHeight and every entry's local y in step, then
 * push the new size to chatScroller. Database messages enter through OnNewDBMessageHandler or
 * InsertOnTop(DBMessage), while taps on bubbles open edit and delete buttons whose results go back
 * out through the OnConfirm and OnRemoveMessage callbacks. For group rooms, the header can expand
 * to show the room description and a join or leave button that updates DBChat.
 */
using DG.Tweening;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Cyvibex.IO.Storage;
using static Cyvibex.Utils.ColorUtils;


namespace Cyvibex.Handlers
{
  internal class ChatRoom : ChatView
  {
    public enum ChatRoomType { Public, Private }
    public enum ConfirmMode { Send, Edit }

    public ChatRoomType chatRoomType = ChatRoomType.Private;
    /// <summary>
    /// Maps a sender id to the display name shown on public-room bubbles; the order of its keys
    /// also chooses each sender's colour in GetMemberColor.
    /// </summary>
    public Dictionary<string, string> members = new Dictionary<string, string>();

    public int MessagesCount => messagesList.Count;
    /// <summary>
    /// An index at or past the end falls back to entry 0, which is normally a date bubble rather
    /// than a message.
    /// </summary>
    public ChatMessage GetMessage(int idx) => messagesList[idx < MessagesCount ? idx : 0];
    public ChatMessage GetMessage(string id)
    {
      // Searches from the end, so if an id appears twice the newest entry wins.
      var index = messagesList.FindLastIndex(m => m.Id == id);
      return (index >= 0 ? messagesList[index] : null);
    }
    public void HighlightMessage(string messageId, bool highlighted = true)
    {
      var m = GetMessage(messageId);
      if (m != null)
        m.Highlighted = highlighted;
    }

    /// <summary>
    /// Holds date bubbles and messages in on-screen order from top to bottom, and each layout
    /// method indexes into it directly.
    /// </summary>
    private readonly List<ChatMessage> messagesList = new List<ChatMessage>();
    private ConfirmMode mode = ConfirmMode.Send;
    private ButtonS_UI[] msgUtilsBtns = null;
    private SunSprite chatOverlay = null;
    private ButtonS_UI chatSettingsBtn = null;
    private List<ButtonS_UI> chatRoomButtons = new List<ButtonS_UI>();
    private bool isMember = false;
    private bool extendedHeader = false;
    private ISunText description = null;
    /// <summary>
    /// Date and sender of the last appended message. AddMessage uses them to decide when to add a
    /// date bubble and when to show a sender icon.
    /// </summary>
    private DateTime lastMessageDate = DateTime.MinValue;
    private int lastMessageModified;
    private string lastFrom = "";
    private bool chooseMode = false;
    private SunSprite[] _chooseItems = null;
    private const float mz = -1f;   // messages, in front of the scroll content
    private const float ubmz = -1f; // date bubbles, on the messages' plane

    private static readonly Color[] membersColors = {
      HexToColor("EBA80A"),
      HexToColor("F4B5D7"),
      HexToColor("FF9A00"),
      HexToColor("B786FF"),
      HexToColor("7FE8BE"),
      HexToColor("85C9FA"),
      HexToColor("A2E15B")
    };

    private static readonly Color deletedUserColor = new Color(1f, 1f, 1f, 0.7f);

    /// <summary>
    /// A sender's icon is shown again after a gap longer than this many minutes, which is 900
    /// seconds.
    /// </summary>
    private static readonly int deltaMinutesToShowIcon = 15;

    private static readonly float animDuration = 0.3f;

    public void ShowChat(int id, string title, Texture2D icon = null)
    {
      // The view is built only once; later calls reuse it and only replace the title.
      if (view == null)
      {
        view = CreateView(title, icon, CyvibexController.ButtonTypes.UpArrow, OnConfirmClick);

        BottomAreaColor = Color.clear;
      }
      else this.title.text = title;

        #region Group Chat Header Settings
        if (DBChat.currentRoom != null)
        {
          // The settings button is created once and kept across later ShowChat calls for other
          // rooms.
          if (chatSettingsBtn == null)
          {
          var btnSize = new Vector2(40, 40);
          chatSettingsBtn = ButtonS_UI.CreateButtonS(topArea.transform, new Vector3((CyvibexController.ScreenWidth - btnSize.x) / 2f - padding, 0f, -.1f), CyvibexController.ButtonTypes.GroupV, btnSize, CyvibexController.ButtonColors.Red);
          chatSettingsBtn.ButtonSprite.color = Color.clear;
          chatSettingsBtn.IconSprite.color = cyvibexColors[CyvibexController.CyvibexColors.WarmBrown] * new Vector4(1, 1, 1, 0.65f);
          chatSettingsBtn.IconSprite.scale = new Vector3(.7f, .7f, 1);
          chatSettingsBtn.SubscribeOnButtonClick((n) => OnChatSetting(n));
          }
          // Membership is read from the user's group map. An expanded header is collapsed first so
          // it is rebuilt for the new room, and non-members get the settings panel with no input
          // area.
          isMember = DBChat.currentUser.groups.ContainsKey(DBChat.currentRoom.Id);
          if (extendedHeader) ShowChatSettings(false);
          if (!isMember)
          {
            ShowChatSettings(true);
            HideBottomArea(true);
          }
          else HideBottomArea(false);
        }
        #endregion
    }

    private void OnChatSetting(int n) => ShowChatSettings(!extendedHeader);

    /// <summary>
    /// Expands the header by stacking the description and then the join or leave button below the
    /// title. Height is accumulated as half-sizes plus padding, so each element is centred under
    /// the previous one, and the final value becomes the header height. Collapsing destroys those
    /// elements and restores headerSize.y.
    /// </summary>
    private void ShowChatSettings(bool show)
    {
      if (show)
      {
        if (DBChat.currentRoom != null)
        {
          var height = title.preferredHeight / 2f;
          if (!string.IsNullOrEmpty(DBChat.currentRoom.description))
          {
            description = UTextCreate.CreateUiTextGO(topArea, "Description");
            description.TextContainerSize = new Vector2(0.9f * TopAreaSize.x, 40);
            description.FontSize(24);
            description.color = cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
            description.text = DBChat.currentRoom.description;
            height += description.preferredHeight / 2f;
            description.transf.localPosition = new Vector3(0, -height, 0);
            height += description.preferredHeight / 2f + padding;
          }
          if (DBChat.currentRoom.type == DBChatRoom.ChatRoomType.Public)
          {
            var btnSize = new Vector2(0.6f * headerSize.x, 40);
            height += padding + btnSize.y / 2f;
            var leave = Localization.Translate("leaveGroup");
            var join = Localization.Translate("joinGroup");
            var btn = ButtonS_UI.CreateButtonS(topArea.transform, new Vector3(0f, -height, 1f),
                                     CyvibexController.ButtonTypes.NoIcon, btnSize,
                                     isMember ? CyvibexController.ButtonColors.Red : CyvibexController.ButtonColors.Blue,
                                     isMember ? leave : join);
            // Leaving removes the room from the user's groups. Joining adds it with value 0 and
            // collapses the header at once. Either way the user record is saved, and membership is
            // flipped only inside the save callback.
            btn.SubscribeOnButtonClick((string n) =>
            {
              if (isMember) DBChat.currentUser.groups.Remove(DBChat.currentRoom.Id);
              else if (!DBChat.currentUser.groups.ContainsKey(DBChat.currentRoom.Id))
              {
                DBChat.currentUser.groups.Add(DBChat.currentRoom.Id, 0);
                ShowChatSettings(false);
              }

              DBChat.UpdateUser(DBChat.currentUser, () =>
              {
                // The user is added to the room's member map only if absent, so repeated joins do
                // not add duplicate keys.
                if (!DBChat.currentRoom.members.ContainsKey(DBChat.currentUser.Id))
                {
                  DBChat.currentRoom.members.Add(DBChat.currentUser.Id, 0);
                  DBChat.UpdateChatRoom(DBChat.currentRoom);
                }
                isMember = !isMember;
                // Unity's overloaded null check is true once the button has been destroyed, for
                // example by the ShowChatSettings(false) call on join.
                if (btn != null)
                {
                  btn.ButtonCaptionText = isMember ? leave : join;
                  btn.FadeButtonColor(isMember ? CyvibexController.ButtonColors.Red : CyvibexController.ButtonColors.Blue, 0.3f);
                }
                HideBottomArea(!isMember);
              });

            });
            chatRoomButtons.Add(btn);
            height += btnSize.y / 2f + padding;
          }
          height += headerSize.y / 2f;
          SetHeaderHeight(height);
        }
      }
      else
      {
        if (description != null)
        {
          Destroy(description.gameObj);
          description = null;
        }
        foreach (var c in chatRoomButtons)
          if (c != null) Destroy(c.gameObject);
        SetHeaderHeight(headerSize.y);
      }
      extendedHeader = show;
    }

    /// <summary>
    /// Appends a bubble under the current content and returns its id, or null if no scroller exists
    /// or the message could not be created. Public rooms label incoming bubbles with the sender's
    /// name from members, or "Deleted user" if the sender is not in members. Messages without a
    /// database record get a fresh UUID.
    /// </summary>
    public string AddMessage(object obj, ChatMessage.Direction dir = ChatMessage.Direction.Out, DBMessage dbm = null, bool scrollTo = true)
    {
      if (chatScroller == null) return null;
      var memberName = chatRoomType == ChatRoomType.Public && dbm != null ? (members.ContainsKey(dbm.from) ? members[dbm.from] : "Deleted user") : null;
      var icon = chatRoomType == ChatRoomType.Public && dir == ChatMessage.Direction.In;
      ChatMessage m = ChatMessage.CreateMessage(obj, dir, dbm == null ? SunId.GetUUID() : dbm.Id, dbm, _chatSize.x, memberName, icon, OnMessageClick);
      if (m != null)
      {
        // A date bubble is added whenever the day of year differs from the last appended
        // message's.
        if (m.CreatedAt.DayOfYear != lastMessageDate.DayOfYear)
        {
          var ub = ChatMessage.CreateUtilityBubble(m.CreatedAt.ToString("m", Localization.currentCultureInfo), _chatSize.x);
          ub.transform.SetParent(chatScroller.ContentObject.transform);
          // For the very first entry the bubble is placed just above where the message will land
          // and contentHeight is not grown. The subtraction at the check on a lone utility entry
          // below makes up the difference.
          if (messagesList.Count == 0)
            ub.transform.localPosition = new Vector3(0, m.Size.y - contentHeight + ub.Size.y / 2f + padding, ubmz);
          else
          {
            ub.transform.localPosition = new Vector3(0, -ub.Size.y / 2f - padding - contentHeight, ubmz);
            contentHeight += ub.Size.y + 2 * padding;
          }
          messagesList.Add(ub);
        }

        if (icon)
        {
          TimeSpan ts = new TimeSpan(m.CreatedAt.Ticks - lastMessageDate.Ticks);
          // Example: the same sender posting 10 minutes after their previous message gets no icon,
          // while a new sender or a gap over 15 minutes does.
          m.EnableIcon = dbm.from != lastFrom || ts.TotalSeconds > deltaMinutesToShowIcon * 60;
          m.FromTextColor = GetMemberColor(dbm.from);
        }
        lastFrom = dbm != null ? dbm.from : "";
        m.transform.SetParent(chatScroller.ContentObject.transform);

        if (messagesList.Count == 1 && messagesList[0].MessageType == ChatMessage.Type.Utility)
          contentHeight -= m.Size.y;
        // Entries grow downward, so y is negative. Example: with contentHeight 0, size 100 and
        // padding 20, the centre is at -50 and contentHeight becomes 110, and the scroll content
        // is 120 high.
        m.transform.localPosition = new Vector3(0, -m.Size.y / 2f - contentHeight, mz);
        messagesList.Add(m);
        lastMessageDate = m.CreatedAt;
        if (m.dbm != null) lastMessageModified = m.dbm.edited;
        contentHeight += m.Size.y + padding / 2f;
        var scrollContentSize = new Vector2(_chatSize.x, contentHeight + padding / 2f);
        chatScroller.UpdateContentSize(scrollContentSize);
        if (scrollTo) ScrollTo(m.transform.localPosition.y, m.Size.y);
      }
      return m != null ? m.Id : null;
    }

    /// <summary>
    /// Colours cycle through the seven entries by the sender's position among members' keys.
    /// Example: position 9 gives 9 % 7 = 2, the third colour. Unknown senders get translucent
    /// white.
    /// </summary>
    private Color GetMemberColor(string memberId)
    {
      var index = Array.IndexOf(members.Keys.ToArray(), memberId);
      return index >= 0 ? membersColors[index % membersColors.Length] : deletedUserColor;
    }

    /// <summary>
    /// Chooses the bubble content by message type. TaskMedia is inserted only when GetTexture calls
    /// back. Stickers are 128×128 sprites named by the message text.
    /// </summary>
    public void InsertOnTop(DBMessage m)
    {
      if (m.type == DBMessage.MessageType.Text) InsertOnTop(m.text, m.from == DBChat.currentUser.Id ? ChatMessage.Direction.Out : ChatMessage.Direction.In, m);

      else if (m.type == DBMessage.MessageType.TaskMedia)
        GetTexture(m.path_to_media, texture => InsertOnTop(texture, m.from == DBChat.currentUser.Id ? ChatMessage.Direction.Out : ChatMessage.Direction.In, m));
      else if (m.type == DBMessage.MessageType.Sticker)
      {
        var imageSize = new Vector2(128, 128);
        var stickerSprite = SunSprite.CreateSpriteFromCollection("Sticker", transform, imageSize, "ChatEmojiCollection", m.text);
        InsertOnTop(stickerSprite, m.from == DBChat.currentUser.Id ? ChatMessage.Direction.Out : ChatMessage.Direction.In, m);
      }
    }

    /// <summary>
    /// Prepends an older message above the existing history and returns its id, or null. It reads
    /// messagesList[1], so the list must already hold a date bubble followed by at least one
    /// message.
    /// </summary>
    public string InsertOnTop(object obj, ChatMessage.Direction dir = ChatMessage.Direction.Out, DBMessage dbm = null, bool scrollTo = true)
    {
      if (chatScroller == null) return null;
      var memberName = chatRoomType == ChatRoomType.Public && dbm != null ? (members.ContainsKey(dbm.from) ? members[dbm.from] : "Deleted user") : null;
      var icon = chatRoomType == ChatRoomType.Public && dir == ChatMessage.Direction.In;
      ChatMessage m = ChatMessage.CreateMessage(obj, dir, dbm == null ? SunId.GetUUID() : dbm.Id, dbm, _chatSize.x, memberName, icon, OnMessageClick);
      if (m != null)
      {
        // t is the total height added at the top: the message plus half padding, and a date bubble
        // plus two paddings when the day changes.
        float t = m.Size.y + padding / 2f;
        bool isFirst = true;
        // isFirst is true when the new message shares the top message's day. In that case the
        // existing date bubble is moved up by t here and shifted back down by t in the loop below,
        // so it keeps its place above the new message.
        if (messagesList[1].CreatedAt.DayOfYear != m.CreatedAt.DayOfYear)
        {
          isFirst = false;
          var ub = ChatMessage.CreateUtilityBubble(m.CreatedAt.ToString("m", Localization.currentCultureInfo), _chatSize.x);
          ub.transform.SetParent(chatScroller.ContentObject.transform);
          ub.transform.localPosition = new Vector3(0, messagesList[0].transform.localPosition.y + -ub.Size.y / 2f + padding, ubmz);
          t += ub.Size.y + 2 * padding;
          messagesList.Insert(0, ub);
        }
        else messagesList[0].transform.localPosition += new Vector3(0f, t, 0f);

        // The new message's centre is set just above the current top entry, separated by half
        // padding, before the shared shift moves everything down by t.
        float y = messagesList[1].transform.localPosition.y + messagesList[1].Size.y / 2f + m.Size.y / 2f + padding / 2f;
        m.transform.SetParent(chatScroller.ContentObject.transform);
        m.transform.localPosition = new Vector3(0, y, mz);
        messagesList.Insert(1, m);

        if (dir == ChatMessage.Direction.In)
        {
          // An older message within 15 minutes of the one now above it loses its icon, since the
          // newer message now shows one.
          TimeSpan ts = new TimeSpan(messagesList[2].CreatedAt.Ticks - m.CreatedAt.Ticks);
          if (messagesList.Count > 2 && ts.TotalSeconds < deltaMinutesToShowIcon * 60)
            messagesList[2].EnableIcon = false;
          m.FromTextColor = GetMemberColor(dbm.from);
        }

        for (int i = isFirst ? 0 : 1; i < messagesList.Count; i++)
        {
          var pos = messagesList[i].transform.localPosition;
          pos.y -= t;
          messagesList[i].transform.localPosition = pos;
        }

        contentHeight += t;
        // The scroll position grows by the same t, so the messages the user was reading stay where
        // they were while history loads above them.
        var lPos = chatScroller.Position;
        lPos.y += t;

        var scrollContentSize = new Vector2(_chatSize.x, contentHeight + padding / 2);
        chatScroller.UpdateContentSize(scrollContentSize);

        chatScroller.Position = lPos;
      }
      return m != null ? m.Id : null;
    }

    public void OnNewDBMessageHandler(DBMessage m)
    {
      // long.MaxValue marks "not set yet", so only the first message handled after a reset records
      // its creation time.
      if (DBChat.onNewMessageEndAt == long.MaxValue) DBChat.onNewMessageEndAt = m.created_at;
      // Messages already on screen with the same id are skipped, so duplicate deliveries do not
      // create duplicate bubbles.
      if (GetMessage(m.Id) == null)
      {
        if (m.type == DBMessage.MessageType.Text) AddMessage(m.text, m.from == DBChat.currentUser.Id ? ChatMessage.Direction.Out : ChatMessage.Direction.In, m);
        else if (m.type == DBMessage.MessageType.TaskMedia)
          GetTexture(m.path_to_media, texture => AddMessage(texture, m.from == DBChat.currentUser.Id ? ChatMessage.Direction.Out : ChatMessage.Direction.In, m));
        else if (m.type == DBMessage.MessageType.Sticker)
        {
          var imageSize = new Vector2(128, 128);
          var stickerSprite = SunSprite.CreateSpriteFromCollection("Sticker", transform, imageSize, "ChatEmojiCollection", m.text);
          AddMessage(stickerSprite, m.from == DBChat.currentUser.Id ? ChatMessage.Direction.Out : ChatMessage.Direction.In, m);
        }
      }
    }
    public SunSprite[] ChooseItems => _chooseItems;

    /// <summary>
    /// Builds tappable choice items, then swaps the input area for a choice panel. The panel height
    /// is the item extent plus padding, clamped to 40–200; for example, 230 becomes 200.
    /// </summary>
    public void AddChoose(ChooseItem[] items, bool shuffle, Action<int> callback = null)
    {
      _chooseItems = CreateChoose(items, n =>
      {
        if (callback != null)
          callback(n);
      });

      if (_chooseItems != null)
      {

        HideBottomArea(true);
        chooseMode = true;
        var extSize = EnableChoosePanel(true, _chooseItems, shuffle);
        extSize += padding;
        ShowBottomPanel(true, Mathf.Clamp(extSize, 40, 200));
      }
    }

    private Action<DBMessage> OnRemoveMessage;
    public void SubscribeOnRemoveMessage(Action<DBMessage> callback)
    {
      OnRemoveMessage = callback;
    }

    /// <summary>
    /// Destroys the newest entry with this id and moves every entry after it up by its height plus
    /// half padding. It returns false if the id is not found. The removed message's database
    /// record, which may be null for local-only bubbles, is passed to the subscriber unless
    /// invokeCallback is false.
    /// </summary>
    public bool RemoveMessage(string messageId, bool invokeCallback = true)
    {
      int index = messagesList.FindLastIndex(m => m.Id == messageId);
      if (index >= 0)
      {
        var dbm = messagesList[index].dbm;
        float t = messagesList[index].Size.y + padding / 2f;
        Destroy(messagesList[index].gameObject);
        messagesList.RemoveAt(index);
        contentHeight -= t;

        int n = messagesList.Count;
        for (int i = index; i < n; i++)
        {
          var pos = messagesList[i].transform.localPosition;
          pos.y += t;
          messagesList[i].transform.localPosition = pos;
        }
        var scrollContentSize = new Vector2(_chatSize.x, contentHeight + padding / 2f);
        chatScroller.UpdateContentSize(scrollContentSize);
        if (invokeCallback && OnRemoveMessage != null)
          OnRemoveMessage.Invoke(dbm);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Switches the input into edit mode: the confirm button shows a check mark and carries the
    /// message id as its name, and the text box is prefilled with the current caption.
    /// </summary>
    private void EditMessage(string messageId)
    {
      var m = GetMessage(messageId);
      if (m != null)
      {
        mode = ConfirmMode.Edit;
        confirmBtn.ButtonType = CyvibexController.ButtonTypes.CheckMark;
        confirmBtn.name = messageId;
        sunInputText.Text = m.Caption;
        sunInputText.Select();
      }
    }

    public void ScrollToMessage(string id)
    {
      // Unlike the other lookups, this one takes the first match by id.
      int index = messagesList.FindIndex(m => m.Id == id);
      if (index >= 0)
      {
        var m = messagesList[index];
        m.Highlighted = true;
        // Scrolls so the message's bottom sits just above the viewport's bottom edge. When all
        // content fits in the viewport, the message is only highlighted.
        float endScrollPos = m.transform.localPosition.y + _scrollViewSize.y - m.Size.y / 2 - padding / 2;
        if (contentHeight > _scrollViewSize.y)
          chatScroller.AnimToPos(new Vector2(0, -endScrollPos), .18f, false);
      }
    }

    private Action<string, string, ConfirmMode> OnConfirm;
    public void SubscribeOnConfirmButton(Action<string, string, ConfirmMode> callback)
    {
      OnConfirm = callback;
    }

    /// <summary>
    /// Blank or whitespace-only input does nothing except reset the bottom area and mode. In edit
    /// mode the bubble is updated locally before subscribers are told. The mode always returns to
    /// Send afterward.
    /// </summary>
    private void OnConfirmClick(string messageId)
    {
      if (!string.IsNullOrEmpty(sunInputText.Text.Trim()))
      {
        if (mode == ConfirmMode.Edit)
        {
          EditMessage(messageId, sunInputText.Text);
          confirmBtn.ButtonType = CyvibexController.ButtonTypes.UpArrow;
        }

        foreach (var m in messagesList)
          m.Highlighted = false;
        if (OnConfirm != null)
          OnConfirm(messageId, sunInputText.Text, mode);
        sunInputText.Text = "";
      }
      SetBottomAreaHeight(bottomAreaSize.y, mode == ConfirmMode.Edit);
      mode = ConfirmMode.Send;
    }

    /// <summary>
    /// Sends the sticker's unicode as the message text. The sticker branches later use that text as
    /// the sprite name in the emoji collection.
    /// </summary>
    protected override void OnStickerSelect(string unicode) => DBChat.InsertMessage(DBChat.currentRoom, unicode, 0, DBChat.currentUser.Id, DBMessage.MessageType.Sticker, "");

    /// <summary>
    /// Re-captions a bubble and absorbs the size change t = old − new while keeping its top edge
    /// fixed. Example: growing from 80 to 120 gives t = -40, so the bubble moves down 20, later
    /// entries move down 40, and contentHeight grows 40.
    /// </summary>
    public void EditMessage(string messageId, string text)
    {
      int index = messagesList.FindLastIndex(m => m.Id == messageId);
      if (index >= 0)
      {
        var m = messagesList[index];
        float s = m.Size.y;
        m.Caption = text;
        float t = s - m.Size.y;

        m.transform.localPosition = new Vector3(m.transform.localPosition.x, m.transform.localPosition.y + t / 2f, mz);

        int n = messagesList.Count;
        for (int i = index + 1; i < n; i++)
        {
          var pos = messagesList[i].transform.localPosition;
          pos.y += t;
          messagesList[i].transform.localPosition = pos;
        }
        contentHeight -= t;
        var scrollContentSize = new Vector2(_chatSize.x, contentHeight + padding / 2);
        chatScroller.UpdateContentSize(scrollContentSize);
      }
    }
    private void OnMessageLongPress(string messageId) { }

    private void OnMessageClick(string messageId)
    {
      // Taps are ignored while scrolling, while the keyboard is up or while a choice is pending.
      if (chatScroller.IsScrolling || !KeyboardHidden || chooseMode) return;
      var btnSize = new Vector2(40, 40);
      var m = GetMessage(messageId);
      if (m != null)
      {
        var pos = m.transform.position;
        pos.x = m.bubblePos.x;
        // The buttons go just above the bubble. If they would reach into the header, nothing is
        // shown.
        pos.y += m.Size.y / 2f + btnSize.y / 2f - padding;
        if (pos.y + btnSize.y / 2f - padding > topArea.transform.position.y - headerSize.y / 2f)
          return;
        // For bubbles narrower than two button widths, the row is nudged by the difference: left
        // for outgoing bubbles and right for incoming ones.
        if (m.Size.x / 2f < btnSize.x)
        {
          int sign = m.Output ? -1 : 1;
          pos.x += sign * (btnSize.x - m.Size.x / 2f);
        }
        var types = new List<CyvibexController.ButtonTypes>();
        // Only your own messages can be edited. Deletion needs a removable message and, in public
        // rooms, also your own message.
        if (m.Output)
          types.Add(CyvibexController.ButtonTypes.EditPen);
        if (m.Removable)
          if (chatRoomType != ChatRoomType.Public || m.Output)
            types.Add(CyvibexController.ButtonTypes.Bin);
        if (types.Count > 0)
        {
          msgUtilsBtns = CreateMessageBtns(transform.InverseTransformPoint(pos), btnSize, types.ToArray(), messageId);
          // The overlay sits 90 units toward the camera and the buttons 100, so the buttons stay
          // above the overlay that catches outside taps.
          chatOverlay = TaskUtils.OverlayFadeIn(transform, transform.localPosition.z - 90, .15f, animDuration);
        }
      }
    }
    /// <summary>
    /// Lays the buttons out in a centred row with pitch button width plus half padding. Each button
    /// starts near zero scale and disabled, and is enabled only when its grow tween finishes, so it
    /// cannot be tapped mid-animation.
    /// </summary>
    private ButtonS_UI[] CreateMessageBtns(Vector3 lPos, Vector2 btnSize, CyvibexController.ButtonTypes[] types, string messageId)
    {
      int n = types.Length;
      var b = new ButtonS_UI[n];
      float a = btnSize.x + padding / 2f;
      float rowWidth = n > 1 ? n * a : btnSize.x;
      // When half the row would overflow the screen edge, the row is pulled back toward the centre
      // by the overflow. Example: ScreenWidth 720, world x 330, two 40-wide buttons and padding 20
      // give a row width of 100; 330 + 50 − 360 = 20 units of shift.
      float shiftX = -Math.Sign(lPos.x) * (Mathf.Abs(transform.TransformPoint(lPos).x) + rowWidth / 2f > ScreenWidth / 2f ? Mathf.Abs(transform.TransformPoint(lPos).x) + rowWidth / 2f - ScreenWidth / 2f : 0);
      for (int i = 0; i < n; i++)
      {
        b[i] = ButtonS_UI.CreateButtonS(transform, new Vector3(shiftX + lPos.x - rowWidth / 2f + a / 2 + i * a, lPos.y, lPos.z - 100f), types[i], btnSize, CyvibexController.ButtonColors.Blue);
        b[i].name = messageId;
        b[i].enabled = false;
        b[i].transform.localScale = nearZeroVector;
        b[i].SubscribeOnButtonClick(OnMessageUtilsButton);
        var b_ = b[i];
        var tweener = b_.transform.DOScale(Vector3.one, animDuration);
        tweener.OnComplete(() =>
        {
          b_.enabled = true;
        });
      }
      return b;
    }
    private void OnMessageUtilsButton(string messageId, CyvibexController.ButtonTypes type)
    {
      switch (type)
      {
        case CyvibexController.ButtonTypes.Bin:
          RemoveMessage(messageId);
          break;
        case CyvibexController.ButtonTypes.EditPen:
          EditMessage(messageId);
          break;
        case CyvibexController.ButtonTypes.Reply:
          break;
      }
      HideMessageButtons(.6f * animDuration);
    }
    /// <summary>
    /// Fades the overlay and shrinks each button, destroying each one when its tween completes.
    /// </summary>
    private void HideMessageButtons(float duration)
    {
      TaskUtils.OverlayFadeOut(chatOverlay, duration);
      foreach (var b in msgUtilsBtns)
        if (b != null)
        {
          var tweener = b.transform.DOScale(nearZeroVector, duration);
          tweener.OnComplete(() => Destroy(b.gameObject));
        }
    }
    protected override void Update()
    {
      base.Update();

      if (sunInputText != null && sunInputText.IsSelected)
        sunInputText.UpdateInputText();

      // A tap that hits the overlay's collider dismisses the message buttons.
      if (chatOverlay != null && InputS.GetMouseButtonDown(0) && Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(InputS.mousePosition), out RaycastHit hit, CyvibexController.RayDistance))
        if (hit.collider.name.Contains("Overlay"))
          HideMessageButtons(.6f * animDuration);

      bool hidden = false;
      // After scrolling, each message's active state is refreshed so only those near the screen
      // stay active.
      if (didScrolling)
        foreach (var m in messagesList)
        {
          bool visible = CheckMessageVisibility(m);
          if (hidden && !visible)
            return;
        }
    }

    /// <summary>
    /// A message stays active while its world y is within one extra screen height beyond either
    /// visible edge. Example: with ScreenHeight 1280, it is active while -1920 &lt; y &lt; 1920.
    /// </summary>
    private static bool CheckMessageVisibility(ChatMessage m)
    {
      float offset = ScreenHeight;
      var visible = m.transform.position.y < ScreenHeight / 2f + offset && m.transform.position.y > -ScreenHeight / 2f - offset;
      if (m.gameObject.activeSelf != visible)
        m.gameObject.SetActive(visible);
      return visible;
    }

    /// <summary>
    /// Creates one button sprite per item and gives it a ButtonS carrying the item's Id. Text
    /// items, or items with imageText, get a rounded background sized to the text plus padding,
    /// with width clamped between 40 and 0.7 of the screen minus padding. A texture is scaled down
    /// to that maximum width.
    /// </summary>
    public SunSprite[] CreateChoose(ChooseItem[] items, Action<int> onClick)
    {
      int fontSize = 20;
      float maxLength = 0.7f * ScreenWidth - padding;
      var fontColor = cyvibexColors[CyvibexController.CyvibexColors.White];
      var n = items.Length;
      var sprites = new SunSprite[n];
      for (int i = 0; i < n; i++)
      {
        var type = items[i].Object.GetType();
        var size = new Vector2(100, 100);

        ISunText text = null;
        SunSprite s = null;
        if (type == typeof(string) || !string.IsNullOrEmpty(items[i].imageText))
        {
          text = UTextCreate.CreateUiTextGO(gameObject);
          text.TextContainerSize = new Vector2(maxLength - padding, 60);
          text.FontSize(fontSize);
          text.alignment = TextAnchor.MiddleCenter;
          text.NotBoxColliderForAllTextOnTextLink = true;
          text.text = (type == typeof(string) ? (string)items[i].Object : items[i].imageText);
          text.TextContainerSize = new Vector2(Mathf.Clamp(text.preferredWidth, 40, maxLength), text.preferredHeight);
          text.color = fontColor;
          size = text.TextContainerSize + new Vector2(padding, padding);

          s = SunSprite.CreateSpriteFromCollection("ChooseItem_" + items[i].Id, transform, size, "ButtonIconCollection", "circleR40", true, false, 0.5f, 0.3f);
          // An item colour left at default(Color) falls back to ColdGray.
          s.Color = items[i].color == default(Color) ? cyvibexColors[CyvibexController.CyvibexColors.ColdGray] : items[i].color;
          text.transf.SetParent(s.transform);
          text.transf.localPosition = Vector3.back * 0.1f;
        }

        if (type == typeof(Texture2D))
        {
          var t = (Texture2D)items[i].Object;
          var wScale = t.width > maxLength ? maxLength / t.width : 1;
          var textureSize = new Vector2(t.width, t.height) * wScale;
          var sI = SunSprite.CreateSpriteFromTexture("Image", s == null ? transform : s.transform, textureSize, t, s == null);
          // When an item has both a caption and a texture, the background grows to hold the image
          // on top and the caption below, separated by half padding.
          if (s == null)
            s = sI;
          else
          {
            s.Size = new Vector2(Mathf.Max(sI.Size.x, size.x), size.y + sI.Size.y + padding / 2f);
            sI.transform.localPosition = new Vector3(0f, (s.Size.y - sI.Size.y - padding) / 2f, -0.1f);
            text.transf.localPosition = new Vector3(0f, (-s.Size.y + text.TextContainerSize.y + padding) / 2f, -0.1f);
          }
        }

        var b = s.gameObject.AddComponent<ButtonS>();
        b.Id = items[i].Id;
        b.SubscribeOnButtonClick(onClick);
        sprites[i] = s;
      }
      return sprites;
    }

  }
}
