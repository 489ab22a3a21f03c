/*
 * Shows the signed-in user's chat rooms as a column of buttons in the chat scroller, and replaces
 * them with the groups found by the search input. ShowList builds the view once and then calls
 * FillList, which asks DBChat for the rooms; a confirmed search asks DBChat for matching groups.
 * Both answers go through SetRooms, which rebuilds every button and the scroller height from
 * scratch. Each DBChat callback first checks `this == null`, because with Unity's null check a
 * component destroyed before the answer arrives compares equal to null.
 */
using Cyvibex.L10n;
using Cyvibex.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvibex.Handlers
{
  /// <summary>
  /// The list of the user's chat rooms (newest first): a button a room under the header; a click hands the room id to the subscriber.
  /// The input at the bottom searches the groups by name; back from the found ones goes to the search-back subscriber.
  /// </summary>
  internal class ChatList : ChatView
  {
    /// <summary>
    /// Holds the buttons of the latest SetRooms; each refresh destroys them and builds new ones.
    /// </summary>
    private readonly List<ButtonS_UI> itemButtons = new List<ButtonS_UI>();
    /// <summary>
    /// Each call to SubscribeOnItemClick replaces the previous subscriber rather than adding one.
    /// </summary>
    private Action<string> onItemClick;
    private Action onSearchBackClick;
    private ISunText emptyText;

    public void SubscribeOnItemClick(Action<string> callback)
    {
      onItemClick = callback;
    }

    public void SubscribeOnSearchBackClick(Action callback)
    {
      onSearchBackClick = callback;
    }

    public void ShowList(int id, string title, Texture2D icon = null)
    {
      // The view is created on the first call only; later calls just change the header title.
      if (view == null)
        view = CreateView(title, icon, CyvibexController.ButtonTypes.ListSearch, OnSearchConfirm);
      else this.title.text = title;

      FillList();
    }

    /// <summary> The user's own rooms. </summary>
    public void FillList()
    {
      if (DBChat.currentUser == null)
      {
        // nobody signed in: DBChat asks for a login, then the list is filled for the user
        DBChat.GetFirebaseUser(u =>
        {
          if (this == null) return;
          // With no user returned, an empty array is passed so the "empty" label is shown instead
          // of an empty page; otherwise FillList is run again.
          if (u == null) SetRooms(new DBChatRoom[0]);
          else FillList();
        });
        return;
      }
      DBChat.GetRoomsForUser(DBChat.currentUser, rooms =>
      {
        if (this == null) return;
        DBChat.HideWaitingSprite(true);
        SetRooms(rooms);
      });
    }

    private void OnSearchConfirm(string _)
    {
      string pattern = sunInputText != null ? sunInputText.Text : string.Empty;
      // An empty pattern is ignored, so the back button and the list keep their current behaviour.
      if (string.IsNullOrEmpty(pattern)) return;

      // The back handler is set before the search so that leaving the results clears the input and
      // goes to the subscriber, or reloads the user's own rooms when there is none.
      SubscribeOnBackButton(n =>
      {
        sunInputText.Text = string.Empty;
        if (onSearchBackClick != null) onSearchBackClick();
        else FillList();
      });
      DBChat.SearchGroups(pattern, rooms =>
      {
        if (this == null) return;
        DBChat.HideWaitingSprite(true);
        SetRooms(rooms);
      });
    }

    protected override void Update()
    {
      base.Update();

      if (sunInputText != null && sunInputText.IsSelected)
        sunInputText.UpdateInputText();
    }

    private void SetRooms(DBChatRoom[] rooms)
    {
      foreach (var b in itemButtons)
        if (b != null) Destroy(b.gameObject);
      itemButtons.Clear();
      if (emptyText != null)
      {
        Destroy(emptyText.gameObj);
        emptyText = null;
      }

      // Null entries and hidden rooms are dropped; a null array is treated as empty.
      var visible = new List<DBChatRoom>();
      foreach (var r in rooms ?? new DBChatRoom[0])
        if (r != null && !r.hidden) visible.Add(r);
      // The comparison is reversed (b against a), so the newest room comes first: rooms with
      // last_update 5 and 9 are listed 9, then 5.
      visible.Sort((a, b) => b.last_update.CompareTo(a.last_update));

      // With padding 10 and a chat width of 600, each item is 560 by 60; the first is centred at y
      // -40, contentHeight then grows from 10 to 80, and the second is centred at -110.
      var itemSize = new Vector2(_chatSize.x - 4 * padding, padding * 6f);
      contentHeight = padding;
      foreach (var room in visible)
      {
        // The id is copied into a local inside the loop, so each button's closure reports its own
        // room.
        string roomId = room.Id;
        string caption = string.IsNullOrEmpty(room.title) ? roomId : room.title;
        var btn = ButtonS_UI.CreateButtonS(chatScroller.ContentObject.transform, new Vector3(0, -contentHeight - itemSize.y / 2f, -1f),
          CyvibexController.ButtonTypes.NoIcon, itemSize, CyvibexController.ButtonColors.Blue, caption);
        btn.name = "ChatListItem_" + roomId;
        btn.SubscribeOnButtonClick(new Action<string>(_ => { if (onItemClick != null) onItemClick(roomId); }));
        itemButtons.Add(btn);
        contentHeight += itemSize.y + padding;
      }

      // The empty label takes the same slot as a button, so the content height still accounts for
      // it.
      if (visible.Count == 0)
      {
        emptyText = UTextCreate.CreateUiTextGO(chatScroller.ContentObject, "EmptyList");
        emptyText.TextContainerSize = itemSize;
        emptyText.FontSize(30);
        emptyText.alignment = TextAnchor.MiddleCenter;
        emptyText.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
        emptyText.text = Localization.Translate("ChatListEmpty");
        emptyText.transf.localPosition = new Vector3(0, -contentHeight - itemSize.y / 2f, -1f);
        contentHeight += itemSize.y + padding;
      }

      chatScroller.UpdateContentSize(new Vector2(_chatSize.x, contentHeight));
    }
  }
}
