/*
 * Runs a lesson task as a Firebase-backed chat room in one of four modes: plain chat, typed
 * answers to a series of questions, picking one of several choice items, or finding hidden words
 * in a letter grid. Start builds the question list from the task data and fetches the chat user.
 * CreateChatView then opens or creates the lesson's room and wires message events, and ShowChat
 * loads the newest messages, rebuilds progress from them and posts the title and next question.
 * Answers arrive through OnChatConfirmButton, OnChose or the grid's end-selection callback; each
 * updates currStatus and stores it through SaveResult. Only the status is saved, so per-question
 * progress is rebuilt from the room's messages on every load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using Firebase.Extensions;
using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.Utils;
using UnityEngine;
using DBA = Firebase.Auth;
using Random = System.Random;

#pragma warning disable 414

namespace Cyvibex.TaskScripts
{
    /// <summary> Use this class as a base for creating scripts for chat tasks. </summary>
    public class TaskChatScript : TaskScript
    {
        //===============================[/-----/ VARIABLES /-----/]===============================
        Models.Tasks.Task task;
        /// <summary>
        /// Chat view created in CreateChatView once the user fetch returns; the message event
        /// handlers check it for null before using it.
        /// </summary>
        ChatRoom chat;
        /// <summary>
        /// Saved result read in ShowChat; a null value is treated everywhere as a task that is not
        /// yet done.
        /// </summary>
        TaskResult result;
        /// <summary>
        /// Selects which branches run in Start, ShowChat, OnChatConfirmButton and AnimHelper;
        /// Default posts the title and accepts any chat message as an answer.
        /// </summary>
        public enum ChatType { Default, InputText, ChooseAnswer, FindWords }
        public ChatType chatType = ChatType.Default;
        /// <summary>
        /// Created only in FindWords mode; the hint coroutine and the FindWords hand animation use
        /// it.
        /// </summary>
        FindWordsLetterGrid findWordsLetterGrid;
        /// <summary>
        /// Resolved from the task area in ShowChat; ShowWordsFirstLetters fades first letters to
        /// the hint color and back to this color.
        /// </summary>
        Color gridFontColor;
        Color gridFontHintColor;

        /// <summary>
        /// One question and its expected answer; in InputText answerWord holds the question's
        /// keywords, and in FindWords it holds the word hidden in the grid.
        /// </summary>
        struct AQuestion
        {
            public string question;
            public string answerWord;
        }
        /// <summary>
        /// In InputText this list is read by questionIdx and never shrinks; in FindWords element 0
        /// is the current word and found words are removed, so an empty list means every word is
        /// found.
        /// </summary>
        private List<AQuestion> questions = new List<AQuestion>();
        /// <summary>
        /// Task title, also compared with stored message texts to recognise earlier title posts.
        /// </summary>
        private string mainTitle = "";
        /// <summary>
        /// Static, so a color set from task areas in Start stays for later instances unless another
        /// task overwrites it.
        /// </summary>
        private static Color multiQuestionColor = ColorUtils.HexToColor("9D5188");
        private static Color bottomAreaColor = new Color();

        /// <summary>
        /// InputText progress: index of the next question to post, advanced once for each question
        /// restored as answered and once for each sent message.
        /// </summary>
        int questionIdx;
        /// <summary>
        /// Set at the end of the message load callback in ShowChat.
        /// </summary>
        bool messagesLoaded;
        //===============================[/-----/ VARIABLES /-----/]===============================


        //===============================[/-----/ METHODS /-----/]===============================
        //===============================[/-----/ START /-----/]===============================
        void Start()
        {
            // With no current task nothing is set up, and no chat view is created.
            task = InitCurrentTask();
            if (task == null)
                return;
            // Both static colors are replaced only when the last area sets an items background
            // color; bgColor is taken from that same area even if it is unset.
            if (task.areas != null) // overwrite task base defaults if set in file
                if (task.areas.Last().itemsBgColor != new Color()) {
                    multiQuestionColor = task.areas.Last().itemsBgColor;
                    bottomAreaColor = task.areas.Last().bgColor;
                }
            mainTitle = task.title;

            // The cast assumes the task object matches the mode chosen in chatType.
            if (chatType == ChatType.InputText) {
                Models.Tasks.TaskInputText taskIT = (Models.Tasks.TaskInputText)task;
                if (taskIT.questions.Count > 0) {
                    foreach (Models.Tasks.TaskInputText.InputTextQuestion q in taskIT.questions) {
                        AQuestion aq = new AQuestion();
                        aq.question = q.text;
                        aq.answerWord = q.keywords;
                        questions.Add(aq);
                    }
                    // One answer star per question; with no questions AnswerStarsCount keeps its
                    // earlier value.
                    task.AnswerStarsCount = questions.Count;
                }
            } else if (chatType == ChatType.FindWords) {
                // Each line of wordsDescription holds a clue with its answer in brackets, e.g.
                // "Capital of France [PARIS]".
                string[] qws = ((Models.Tasks.TaskFindWords)task).wordsDescription.Split(new char[] { '\n' });
                foreach (string qw in qws) {
                    int idx1 = qw.IndexOf("["), idx2 = qw.IndexOf("]");
                    // Only lines with a '[' before a ']' become questions; other lines are
                    // skipped.
                    if (idx1 >= 0 && idx2 > 0 && idx2 > idx1) {
                        AQuestion aq = new AQuestion();
                        // For "Capital of France [PARIS]": idx1 = 18 and idx2 = 24, so question =
                        // Substring(0, 17) = "Capital of France" (the character before '[' is
                        // dropped) plus nothing after ']', and answerWord = Substring(19, 5) =
                        // "PARIS".
                        aq.question = qw.Substring(0, idx1 - 1) + (idx2 < qw.Length - 1 ? qw.Substring(idx2 + 1) : "");
                        aq.answerWord = qw.Substring(idx1 + 1, idx2 - idx1 - 1);
                        questions.Add(aq);
                    }
                }
                task.AnswerStarsCount = questions.Count;
            }
            // The chat view is built in a callback, so Start goes on to SetTask and LoadResult
            // without waiting for it.
            DBChat.GetFirebaseUser(CreateChatView);

            SetTask(); // needed before load result (due status override etc.)
            LoadResult();
        }

        void CreateChatView(DBUser u)
        {
            // Without a user, no room is set up; an existing view is only shown again.
            if (u == null) {
                if (chat != null)
                    chat.ShowChat(task.taskId, task.lesson.title);
                return;
            }
            DBChat.currentUser = u;

            // The view height is the screen minus the navigation bar and the answer area plus
            // padding; the y offset moves its center by half the difference between those two
            // heights.
            Vector2 csize = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight - CyvibexController.NaviBarHeight - (answerAreaHeight + CyvibexController.padding));
            Vector3 initialChatViewPosition = new Vector3(0f, (CyvibexController.NaviBarHeight - (answerAreaHeight + CyvibexController.padding)) / 2, 0f);
            if (chatType == ChatType.FindWords) {
                // FindWords keeps half the height and lifts the view by a quarter screen minus two
                // paddings, freeing the lower part for the letter grid built in ShowChat.
                csize *= new Vector2(1f, 0.5f);
                initialChatViewPosition = new Vector3(0f, (CyvibexController.NaviBarHeight - (answerAreaHeight + CyvibexController.padding)) / 2 + CyvibexController.ScreenHeight / 4f - 2 * CyvibexController.padding, 0f);
            }
            Lesson l = task.lesson;
            // The room id comes from the lesson number; a user whose groups map lacks it gets it
            // added with 0 and is written back, while a null groups map is left alone.
            string chatRoomId = DBChat.ChatRoomId(l.number);
            if (DBChat.currentUser.groups != null && !DBChat.currentUser.groups.ContainsKey(chatRoomId)) {
                DBChat.currentUser.groups.Add(chatRoomId, 0);
                DBChat.UpdateUser(DBChat.currentUser, null);
            }
            chat = ChatView.Init<ChatRoom>(chatRoomId, csize,
                transform, initialChatViewPosition);

            bool highlightTaskMessages = true;
            // Defined and invoked at once; every later step runs inside nested database callbacks.
            Action startChatAction = () => {
                DBChat.GetChatRoom(new DBChatRoom(chatRoomId), (DBChatRoom r) => {
                    // A missing or untitled room is created from the lesson's title, subtitle and
                    // icon and marked as a task room.
                    if (r == null || String.IsNullOrEmpty(r.title)) {
                        r = new DBChatRoom(chatRoomId);
                        r.title = l.title;
                        r.description = l.subtitle;
                        r.icon_path = l.iconPath;
                        r.type = DBChatRoom.ChatRoomType.Task;
                        DBChat.UpdateChatRoom(r);
                    } else {
                        // An existing room is rewritten only when its title or description no
                        // longer matches the lesson.
                        if (r.title != l.title || r.description != l.subtitle) {
                            r.title = l.title;
                            r.description = l.subtitle;
                            DBChat.UpdateChatRoom(r);
                        }
                    }
                    // The previous room's events are unsubscribed before the current room is
                    // replaced, so its handlers stop feeding this view.
                    DBChat.UnsubscribeRoomEvents(DBChat.currentRoom);
                    DBChat.currentRoom = r;
                    // New messages reach the view through this handler; AddMessageToChat only
                    // writes to the database and relies on it for display.
                    DBChat.OnNewMessage(r, DBChat.defaultMessagesLimit, DBChat.onNewMessageEndAt, (DBMessage m) => {
                        if (chat != null && m != null) {
                            chat.OnNewDBMessageHandler(m);
                            // In InputText mode with questions, this task's messages from anyone
                            // but the current user get multiQuestionColor.
                            if (chatType == ChatType.InputText && questions.Count > 0)
                                if (m.task_id == task.taskId && m.from != DBChat.currentUser.Id)
                                    chat.GetMessage(m.Id).MessageColor = multiQuestionColor;
                        }
                    });
                    // Removals and edits made in the database are mirrored into the view by
                    // message id.
                    DBChat.OnRemoveMessage(r, (DBMessage m) => {
                        if (chat != null && m != null)
                            chat.RemoveMessage(m.Id, true);
                    });
                    DBChat.OnChangeMessage(r, (DBMessage m) => {
                        if (chat != null && m != null)
                            chat.EditMessage(m.Id, m.text);
                    });
                    // Room members are added to the view's member map before the chat is shown.
                    DBChat.GetUsersForRoom(r, (DBUser[] users) => {
                        foreach (DBUser user in users)
                            if (user != null)
                                chat.members.Add(user.Id, user.name);

                        // The icon path comes from Lesson.GetCurrent() while the title comes from
                        // task.lesson; with no icon path ShowChat runs at once without an icon.
                        string imgPath = Lesson.GetCurrent().iconPath;
                        if (!string.IsNullOrEmpty(imgPath)) {
                            IO.Storage.GetTexture(imgPath, delegate (Texture2D texture) {
                                ShowChat(task.taskId, task.lesson.title, texture, highlightTaskMessages);
                            });
                        } else {
                            ShowChat(task.taskId, task.lesson.title, null, highlightTaskMessages);
                        }
                        chat.BottomAreaColor = bottomAreaColor;
                    });
                });
            };

            // Call the action ------>
            startChatAction();
        }
        //===============================[/-----/ START /-----/]===============================


        void OnDestroy()
        {
            // On leaving, a trailing InputText question that the user has not answered is removed,
            // so a later load can post it again.
            if (chat != null) {
                int li = chat.MessagesCount - 1;
                if (li >= 0) {
                    DBMessage lastMessage = chat.GetMessage(li).dbm;
                    if (chatType == ChatType.InputText) {
                        int idx = questions.FindIndex(s => s.question == lastMessage.text);
                        if (idx >= 0)
                            RemoveMessage(lastMessage);
                    }
                }
            }
            // Clearing currentRoom makes AddMessageToChat and the pagination callback skip their
            // work after the view is gone.
            DBChat.UnsubscribeRoomEvents(DBChat.currentRoom);
            DBChat.UpdateRoomLastVisitTime(DBChat.currentRoom);
            DBChat.currentRoom = null;
        }

        /// <summary>
        /// Shows the view, wires older-message paging, picks the choice or sticker panel, then
        /// loads the newest page and rebuilds the task state from it.
        /// </summary>
        void ShowChat(int taskId, string title, Texture2D titleIcon = null, bool highlightTaskMessages = true)
        {
            // Shared by the paging closure and the first load; once a page returns fewer than the
            // limit, no more older pages are requested.
            bool fetchedAllMessages = false;
            chat.ShowChat(taskId, title, titleIcon);
            // Scrolling to the top fetches the page that ends at onNewMessageEndAt, the creation
            // time of the oldest message loaded so far.
            chat.SubscribeOnScrollToEdges((bool top) => {
                if (top && !fetchedAllMessages)
                    DBChat.GetMessages(DBChat.currentRoom, DBChat.defaultMessagesLimit, DBChat.onNewMessageEndAt, (DBMessage[] msgs) => {
                        if (DBChat.currentRoom != null) {
                            // msgs[0] is taken as the oldest message of the page and becomes the
                            // end point for the next request.
                            fetchedAllMessages = msgs.Length < DBChat.defaultMessagesLimit;
                            if (msgs.Length != 0)
                                DBChat.onNewMessageEndAt = msgs[0].created_at;
                            // The last element is skipped and the rest are inserted from newest to
                            // oldest, each above the previous one; for [m0, m1, m2] m1 is inserted
                            // and then m0, leaving m0 on top.
                            for (int i = msgs.Length - 2; i >= 0; i--)
                                chat.InsertOnTop(msgs[i]);
                        }
                    }, false);
            });

            result = LessonResult.GetTaskResult(task);
            // Choice items are offered only while the task is not done; otherwise the sticker
            // panel is enabled for every mode except FindWords, and in ChooseAnswer mode it is
            // left unchanged.
            if (chatType == ChatType.ChooseAnswer && task.chooseItems != null && task.chooseItems.Length > 0 && (result == null || !result.IsDone()))
                AddChoose();
            else
                chat.EnableStickerPanel = (chatType != ChatType.FindWords);

            // First page load; the whole progress rebuild below runs inside this callback.
            DBChat.GetMessages(DBChat.currentRoom, DBChat.defaultMessagesLimit, DBChat.onNewMessageEndAt, (DBMessage[] msgs) => {
                fetchedAllMessages = msgs.Length < DBChat.defaultMessagesLimit;
                string ltmid = string.Empty;
                List<DBMessage> fromCurrUserTaskMessages = new List<DBMessage>();
                List<DBMessage> taskQuestions = new List<DBMessage>();
                string lastMessage = "";

                if (msgs.Length != 0)
                    DBChat.onNewMessageEndAt = msgs[0].created_at;
                foreach (DBMessage m in msgs)
                    if (m.task_id == task.taskId) {
                        // While a saved result is not Done, earlier title posts are removed,
                        // because the title is posted again further down.
                        if (result != null && result.status != TaskResult.Status.Done && m.text == mainTitle)
                            RemoveMessage(m);
                        else {
                            // ltmid ends up as the id of the last kept task message and is used as
                            // the scroll target when the task is done.
                            chat.HighlightMessage(m.Id, highlightTaskMessages);
                            ltmid = m.Id;
                            if (m.from == DBChat.currentUser.Id)
                                fromCurrUserTaskMessages.Add(m);
                            else
                                taskQuestions.Add(m);
                        }
                    }

                // Holds every loaded message of any task, including ones just removed from the
                // view, so neighbours can be checked by position.
                List<DBMessage> taskMessages = msgs.ToList();

                bool isAllCorrect = false;
                if (chatType == ChatType.InputText) { // Correction of currently answered input text question (could be deleted (if wrong) or replaced by user messages)
                    foreach (AQuestion sq in questions) {
                        // Example: questions Q1, Q2 and messages [Q1, answer, Q2]: Q1 is followed
                        // by the user's answer, so questionIdx becomes 1; Q2 is last, so it is
                        // removed and posted again after the title.
                        int idx = taskQuestions.FindIndex(m => m.text == sq.question);
                        if (idx >= 0) { // correct, could be replaced by user messages
                            int cti = taskMessages.FindIndex(m => m.Id == taskQuestions[idx].Id);
                            if (cti >= 0) {
                                if (cti < taskMessages.Count - 1 && taskMessages[cti + 1].from == DBChat.currentUser.Id)
                                    questionIdx++; // just increment, do not remove
                                else
                                    RemoveMessage(taskMessages[cti]);
                            }
                        }
                    }
                }
                // InputText with questions counts as correct once every question is answered;
                // other modes count as correct only when the saved result is done.
                bool notAllDone = (chatType == ChatType.InputText && questions.Count > 0);
                isAllCorrect = ((result != null && result.IsDone() && !notAllDone) || (notAllDone && !(questionIdx < questions.Count)));
                // Stars shown: the number of answered questions, else 1 for a done result, else 0.
                SelectedAnswCount = questionIdx > 0 ? questionIdx : (result != null && result.IsDone() ? 1 : 0);
                NotifyOnNewAnswerGiven(isAllCorrect);

                if (result != null && result.IsDone()) {
                    chat.ScrollToMessage(ltmid);
                } else {
                    // A saved status below Opened is raised to Opened; this relies on the order of
                    // the Status values, and with no saved result currStatus is left as it is.
                    currStatus = (result != null && result.status < TaskResult.Status.Opened ? TaskResult.Status.Opened : currStatus);

                    // Looks back for the newest incoming text message; only the FindWords branch
                    // below uses it.
                    if (chat.MessagesCount > 0)
                        for (int i = chat.MessagesCount - 1; i >= 0; i--) { // find last message sent by taskwizard 
                            ChatMessage cm = chat.GetMessage(i);
                            if (cm.Output == false && cm.MessageType == ChatMessage.Type.Text) {
                                lastMessage = cm.Caption;
                                break;
                            }
                        }
                    if (chatType != ChatType.FindWords) {
                        // The next question is posted from the title's insert callback, so it
                        // follows the title, and questionIdx then points at the question after it.
                        AddMessageToChat(mainTitle, ChatMessage.Direction.In, true, delegate {
                            if (chatType == ChatType.InputText && questionIdx < questions.Count) {
                                AddMessageToChat(questions[questionIdx].question, ChatMessage.Direction.In, true);
                                questionIdx++;
                            }
                        });
                    }
                }
                if (chatType == ChatType.FindWords) {
                    chat.HideBottomArea(true);
                    Models.Tasks.TaskFindWords tfw = (Models.Tasks.TaskFindWords)task;
                    // With more than one area the last one styles the grid; otherwise the first
                    // one does.
                    Models.Tasks.Task.Area area = tfw.areas.Length > 1 ? tfw.areas.Last() : tfw.areas[0];
                    // Each grid color falls back to a palette or fixed color when the area leaves
                    // it at the default Color value.
                    gridFontColor = area.fontColor != new Color() ? area.fontColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White];
                    gridFontHintColor = area.itemsFontEffectColor != new Color() ? area.itemsFontEffectColor : ColorUtils.HexToColor("#F15A24FF");
                    Color bgColor = area.itemsBgColor != new Color() ? area.itemsBgColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Brown];
                    Color selBgColor = area.selectedItemsBgColor != new Color() ? area.selectedItemsBgColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow];
                    // Without a selected font color, the selected background brightened by 1.2 is
                    // used.
                    Color selFontColor = area.selectedItemsFontColor != new Color() ? area.selectedItemsFontColor : selBgColor * 1.2f;

                    Vector2 gridSize = new Vector2(CyvibexController.ScreenWidth, 0.45f * CyvibexController.ScreenHeight);
                    findWordsLetterGrid = FindWordsLetterGrid.CreateGrid(transform, gridSize, new Vector2Int(tfw.fieldColNum, tfw.fieldRowNum), tfw.letters,
                        FindWordsLetterGrid.SelectionMode.Angled, gridFontColor, bgColor, selBgColor, selFontColor);

                    // The grid is 45% of the screen high, and this y places its bottom edge
                    // NaviBarHeight above the screen bottom; for a height of 1000 that is y = -500
                    // + 225 + NaviBarHeight.
                    findWordsLetterGrid.gameObject.transform.localPosition = new Vector3(0, -CyvibexController.ScreenHeight / 2 + gridSize.y / 2 + CyvibexController.NaviBarHeight, -3);

                    foreach (GameObject lg in findWordsLetterGrid.LetterGrid)
                        lg.GetComponentInChildren<ISunText>().canvasOverrideSorting = true;

                    // Correction of currently answered FindWords words
                    foreach (DBMessage m in fromCurrUserTaskMessages) {
                        // A stored answer matches a word written forwards or backwards; struct
                        // Find returns a default value with a null answerWord when nothing
                        // matches.
                        AQuestion aq = questions.Find(s => s.answerWord == m.text || s.answerWord == TextUtils.InverseString(m.text));
                        if (!String.IsNullOrEmpty(aq.answerWord)) {
                            isAllCorrect = false;
                            SelectedAnswCount++;
                            questions.Remove(aq);
                            findWordsLetterGrid.SelectWord(m.text);
                            findWordsLetterGrid.StoreLastSelectionAsWord();
                            // When the last word is restored, the task becomes Done and the
                            // forward button is enabled; otherwise the status is FullyViewed.
                            if (questions.Count == 0) {
                                currStatus = TaskResult.Status.Done;
                                NaviBar.Instance.DisableFwdButtonTimer();
                                NaviBar.Instance.EnableFwdButton(true);
                                isAllCorrect = true;
                                break;
                            } else {
                                currStatus = TaskResult.Status.FullyViewed;
                                NotifyOnNewAnswerGiven(isAllCorrect);
                            }
                        }
                    }
                    // A trailing copy of the current clue is removed first, so the title check
                    // below compares against the message before it and the clue is not posted
                    // twice.
                    if (questions.Count > 0) {
                        if (lastMessage == questions[0].question) {
                            ChatMessage lcm = chat.GetMessage(chat.MessagesCount - 1);
                            chat.RemoveMessage(lcm.Id, true);
                            lastMessage = chat.GetMessage(chat.MessagesCount - 1).Caption;
                        }
                        // Titles are compared after CleanFromLink because incoming texts are
                        // stored with "[" turned into a newline and "]" dropped.
                        if (CleanFromLink(lastMessage) != CleanFromLink(task.title))
                            AddMessageToChat(task.title, ChatMessage.Direction.In);
                        AddMessageToChat(questions[0].question, ChatMessage.Direction.In);
                    }
                    // Only questions[0] is accepted, so the words must be found in the order of
                    // the clues.
                    findWordsLetterGrid.SubscribeOnEndSelection(s => {
                        // A selection made backwards is flipped so that it matches the stored
                        // word.
                        if (questions.Count > 0 && questions[0].answerWord == TextUtils.InverseString(s)) {
                            s = TextUtils.InverseString(s); // flip for further comparison
                        }
                        if (questions.Count > 0 && questions[0].answerWord == s) {
                            // While the hand helper is animating a task hint, outside
                            // auto-testing, the selection is cleared and ignored.
                            if (HandHelper.isAnimation && HandHelper.IsTaskHelper && !isAutoTestingByHelper) {
                                findWordsLetterGrid.ClearLastSelection(findWordsLetterGrid.SelectedWordsNum);
                                return;
                            }
                            isAllCorrect = false;
                            SelectedAnswCount++;
                            // The found word is posted as the user's message, so replaying the
                            // room on the next load can restore it.
                            AddMessageToChat(s, ChatMessage.Direction.Out, true);
                            questions.RemoveAt(0);
                            findWordsLetterGrid.StoreLastSelectionAsWord();
                            // Finding the last word completes the task; otherwise the next clue is
                            // posted and the status stays FullyViewed.
                            if (questions.Count == 0) {
                                currStatus = TaskResult.Status.Done;

                                NaviBar.Instance.DisableFwdButtonTimer();
                                NaviBar.Instance.EnableFwdButton(true);
                                isAllCorrect = true;
                            } else {
                                AddMessageToChat(questions[0].question, ChatMessage.Direction.In);
                                currStatus = TaskResult.Status.FullyViewed;
                            }
                            NotifyOnNewAnswerGiven(isAllCorrect);
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);

                            SaveResult();
                        } else {
                            // A wrong selection is cleared from the grid and plays the failure
                            // sound; nothing is saved.
                            findWordsLetterGrid.ClearLastSelection(findWordsLetterGrid.SelectedWordsNum);
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
                        }
                    });
                }
                // Set only after the first page has been processed.
                messagesLoaded = true;
            }, false);

            // These subscriptions are made right away, before the message load callback has run.
            chat.SubscribeOnConfirmButton(OnChatConfirmButton);
            chat.SubscribeOnRemoveMessage(OnRemoveMessage);
        }

        void AddChoose()
        {
            bool shuffleAnswers = false;
            // The first item alone decides whether textures are loaded; items without a path pass
            // an empty string.
            if (!String.IsNullOrEmpty(task.chooseItems[0].imagePath)) {
                int nc = task.chooseItems.Length;
                string[] paths = new string[nc];
                string[] imageTexts = new string[nc];
                for (int i = 0; i < nc; i++) {
                    paths[i] = String.IsNullOrEmpty(task.chooseItems[i].imagePath) ? "" : task.chooseItems[i].imagePath;
                    imageTexts[i] = task.chooseItems[i].imageText;
                }
                IO.Storage.GetTextures(paths, (Texture2D[] textures) => {
                    for (int i = 0; i < textures.Length; i++) {
                        Handlers.ChooseItem chp = task.chooseItems[i];
                        // Each item is replaced by a new one carrying its loaded texture, so
                        // imageText is saved beforehand and assigned again.
                        task.chooseItems[i] = new Handlers.ChooseItem(chp.Id, textures[i], chp.Correct, chp.color, paths[i]);
                        task.chooseItems[i].imageText = imageTexts[i];
                    }
                    // Answers keep the task's order because shuffleAnswers is false.
                    chat.AddChoose(task.chooseItems, shuffleAnswers, OnChose);
                });
                return;
            }

            chat.AddChoose(task.chooseItems, shuffleAnswers, OnChose);
        }

        /// <summary>
        /// Strips newlines, braces and brackets so that a raw title and its stored form compare
        /// equal; "Find [the] words" and its stored "Find \nthe words" both become "Find the
        /// words".
        /// </summary>
        string CleanFromLink(string s)
        {
            return s.Replace("\n", "").Replace("{", "").Replace("}", "")
                .Replace("[", "").Replace("]", "");
        }

        /// <summary>
        /// Handles a picked choice by its Id and posts the choice and a localised verdict into the
        /// chat.
        /// </summary>
        void OnChose(int n)
        {
            int nc = task.chooseItems.Length;
            bool isCorrect = false;
            // If no item has the Id n, nothing is posted and the task is saved as FullyViewed.
            for (int i = 0; i < nc; i++)
                if (n == task.chooseItems[i].Id) {
                    isCorrect = task.chooseItems[i].Correct;
                    AddMessageToChat(task.chooseItems[i], ChatMessage.Direction.Out);
                    AddMessageToChat(L10n.Localization.Translate(isCorrect ? "correct_answer" : "wrong_answer"),
                        ChatMessage.Direction.In, true, delegate {
                        });
                }
            // A correct pick completes the task and enables the forward button; any other pick
            // leaves it FullyViewed so it can be retried.
            if (isCorrect) {
                currStatus = TaskResult.Status.Done;
                NaviBar.Instance.DisableFwdButtonTimer();
                NaviBar.Instance.EnableFwdButton(true);
            } else
                currStatus = TaskResult.Status.FullyViewed;
            SaveResult();
        }

        /// <summary>
        /// Writes the message to the database only; it appears in the view through the room's
        /// new-message handler, and with insertToDB false or no current room nothing happens and
        /// the callback is not called.
        /// </summary>
        void AddMessageToChat(object obj, ChatMessage.Direction dir = ChatMessage.Direction.In, bool insertToDB = true, Action callback = null)
        {
            // Incoming strings have "[" turned into a line break and "]" dropped.
            if (obj.GetType() == typeof(string) && dir == ChatMessage.Direction.In) {
                obj = ((string)obj).Replace("[", "\n").Replace("]", "");
            }

            if (insertToDB && DBChat.currentRoom != null) {
                DBMessage.MessageType mt = DBMessage.MessageType.Text;
                string msgText = "", mediaPath = "";
                if (obj.GetType() == typeof(string)) {
                    msgText = (string)obj;
                } else if (obj.GetType() == typeof(Handlers.ChooseItem)) {
                    Handlers.ChooseItem ch = (Handlers.ChooseItem)obj;
                    // A choice with an image is stored as task media with its caption and path;
                    // otherwise its Object is cast to string as the message text.
                    if (ch.imagePath != "") {
                        mt = DBMessage.MessageType.TaskMedia;
                        msgText = ch.imageText;
                        mediaPath = ch.imagePath;
                    } else {
                        mt = DBMessage.MessageType.Text;
                        msgText = (string)ch.Object;
                    }
                }
                // Incoming messages are sent as "taskwizard", outgoing ones with an empty sender.
                DBChat.InsertMessage(DBChat.currentRoom, msgText, task.taskId,
                    dir == ChatMessage.Direction.In ? "taskwizard" : "", mt, mediaPath)
                .ContinueWithOnMainThread(t => {
                    // Task.IsCompleted is also true for faulted or canceled tasks, so the callback
                    // runs after any finished insert.
                    if (t != null && t.IsCompleted)
                        if (callback != null)
                            callback();
                });
            }
        }

        /// <summary>
        /// Waits delay seconds when it is positive, then passes the index captured when the
        /// coroutine was started, not the field's later value.
        /// </summary>
        public IEnumerator DelayIE(float delay, int questionIdx, System.Action<int> callback)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            if (callback != null)
                callback(questionIdx);
            yield return null;
        }

        /// <summary>
        /// Sends or edits a user message and, for any text longer than one character, records
        /// progress until the task is Done.
        /// </summary>
        void OnChatConfirmButton(string messageId, string msg, ChatRoom.ConfirmMode mode)
        {
            if (mode == ChatRoom.ConfirmMode.Send) {
                DBChat.InsertMessage(DBChat.currentRoom, msg, Models.Tasks.Task.CurrentTask.taskId, "");
                // The next question is posted 0.8 s later using the index from before the
                // increment below; with questionIdx 1, questions[1] is posted while the field
                // becomes 2.
                if (chatType == ChatType.InputText && questions.Count > 0 && questionIdx < questions.Count)
                    StartCoroutine(DelayIE(0.8f, questionIdx, idx => AddMessageToChat(questions[idx].question, ChatMessage.Direction.In)));
                // Every send advances questionIdx, in every mode and even when no question is
                // left.
                questionIdx++;
            } else if (mode == ChatRoom.ConfirmMode.Edit) {
                // Edits rewrite the stored text of the message with that id.
                DBMessage dbm = chat.GetMessage(messageId).dbm;
                dbm.text = msg;
                DBChat.UpdateMessage(dbm);
            }

            // Messages of one character or less after trimming are not counted; the status set
            // here is never Done, so later messages run this block again.
            if (msg.Trim().Length > 1 && currStatus != TaskResult.Status.Done) {
                bool isAllCorrect = true;
                currStatus = TaskResult.Status.FullyViewed;
                // Example with two questions: after the load questionIdx is 1; answering Q1 makes
                // it 2 (2 > 2 is false), and answering Q2 makes it 3, which counts as all correct.
                isAllCorrect = (!(chatType == ChatType.InputText && questions.Count > 0) || questionIdx > questions.Count);
                NaviBar.Instance.DisableFwdButtonTimer();
                NaviBar.Instance.EnableFwdButton(true);

                SaveResult();
                // After the second answer in that example, questionIdx 3 gives 2 stars; with
                // questionIdx at 0 one star is shown.
                SelectedAnswCount = questionIdx > 0 ? questionIdx - 1 : 1;
                NotifyOnNewAnswerGiven(isAllCorrect);
            }
        }

        /// <summary>
        /// Subscribed to the view's removals, so a message removed by the user is deleted from the
        /// database.
        /// </summary>
        void OnRemoveMessage(DBMessage dbm)
        {
            DBChat.DeleteMessage(dbm);
        }

        /// <summary>
        /// Removes a message from the view by id.
        /// </summary>
        public void RemoveMessage(DBMessage dbm)
        {
            chat.RemoveMessage(dbm.Id, true);
        }

        //===============================[LoadResult/SaveResult]===============================
        /// <summary> Loads previously saved state of task from file and sets currStatus accordingly. </summary>
        public void LoadResult()
        {
            // Runs in Start right after SetTask; only the status is read back.
            TaskResult res_ = LessonResult.GetTaskResult(task);
            if (res_ != null)
                currStatus = res_.status;
            // A Done task shows all its answer stars at once.
            if (currStatus == TaskResult.Status.Done) {
                SelectedAnswCount = task.AnswerStarsCount;
                NotifyOnNewAnswerGiven(true);
            }
        }

        /// <summary> Saves current state of task in JSON via static function. </summary>
        public override void SaveResult()
        {
            // Only the task id, status and the type "chat" are stored; answers live in the chat
            // room's messages.
            Models.Results.TaskChatResult r = new Models.Results.TaskChatResult(task.taskId);
            r.status = currStatus;
            r.taskType = "chat";
            SaveCurrentResult(r);
        }
        //===============================[LoadResult/SaveResult]===============================


        //===============================[`Update`]===============================
        void Update()
        {
            if (InitBaseTaskUpdate(false, true)) {
                if (!messagesLoaded) return;
            }
        }
        //===============================[`Update`]===============================

        //===============================[AnimHelper]===============================
        //===============================[`AnimHelperSimple`/`AnimHelperEffect`]===============================
        /// <summary> (OPTIONAL) Use this function to set animation actions for ChatTasks in editor during development. </summary>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper()) // No action, was scheduled to animate
                return false;

            // For ChooseAnswer, the hand moves to the correct choice button; the last correct item
            // wins, and only a positive id is animated.
            if (chatType == ChatType.ChooseAnswer && task != null && task.chooseItems != null && chat.ChooseItems != null) {
                int goodAnsId = -1;
                foreach (Handlers.ChooseItem ci in task.chooseItems)
                    if (ci.Correct) // only the right one should receive a ctp and blink
                        goodAnsId = ci.Id;
                if (goodAnsId > 0) {
                    SunSprite s = null;
                    foreach (SunSprite c in chat.ChooseItems)
                        if (c.GetComponent<ButtonS>().Id == goodAnsId)
                            s = c;
                    if (s != null) {
                        // The hand starts at x and y zero with the button's z, then moves to the
                        // button.
                        Vector3 approxTaskWizardChatPosition = new Vector3(0, 0, s.transform.position.z);
                        Vector3 goodChoicePosition = s.transform.position;
                        // In auto-testing, the script's done call moves the lesson forward.
                        HandHelper.Instance.AnimHelper(approxTaskWizardChatPosition, goodChoicePosition, goodChoicePosition,
                            "pause(0.2);move2(0.2);clr(0.9);call(done)", true, delegate (string t) {
                                if (HandHelper.isInAutoTest)
                                    CyvibexController._LessonNavigation.AnimHelperToFwd(0, false);
                            });
                    }
                }
            } else if (chatType == ChatType.FindWords && questions != null && questions.Count > 0) {
                // For FindWords, the hand traces the letters of the current word; the word is
                // accepted when the selection callback fires.
                int[] idxs;
                findWordsLetterGrid.Exist(questions[0].answerWord, out idxs);
                List<Vector3> wordPositions = new List<Vector3>();
                for (int ci = 0; ci < idxs.Length; ci++)
                    wordPositions.Add(findWordsLetterGrid.LetterGrid[idxs[ci]].transform.position);
                HandHelper.Instance.AnimHelperPath(wordPositions.ToArray(), true, 0.1f);
                // Actions to play after hand animation for FindWords type should be scheduled in its SubscribeOnEndSelection method
            } else if (HandHelper.isInAutoTest) {
                if (chatType == ChatType.InputText && questions.Count > 0) {
                    // Sends questions.Count + 1 messages so questionIdx ends above the question
                    // count, which OnChatConfirmButton needs before it reports all correct; e.g. 2
                    // questions give 3 sends.
                    for (int qi = 0; qi < questions.Count + 1; qi++)
                        OnChatConfirmButton("1", "Autotest_" + qi, ChatRoom.ConfirmMode.Send);
                } else
                    OnChatConfirmButton("1", "Autotest", ChatRoom.ConfirmMode.Send);
                // After the automated answers, auto-testing moves on to the next task.
                CyvibexController._LessonNavigation.AnimHelperToFwd(0, false);
            }
            return true;
        }
        //===============================[`AnimHelperSimple`/`AnimHelperEffect`]=============================
        //===============================[AnimHelper]===============================




        #region Hints_Effects

        Coroutine showWordsCoroutine;
        /// <summary>
        /// Restarts the hint effect, stopping any run still in progress so the two runs do not
        /// overlap.
        /// </summary>
        public override void StartTaskHintsEffect(float time = 0)
        {
            if (showWordsCoroutine != null)
                StopCoroutine(showWordsCoroutine);
            showWordsCoroutine = StartCoroutine(ShowWordsFirstLetters(time));
        }

        IEnumerator ShowWordsFirstLetters(float time)
        {
            // Shows the hint for 5 seconds after a 0.1 s delay, highlighting the first letter of
            // every word still to find.
            float showTime = 5f;
            Color showColor = gridFontHintColor;
            Color hideColor = gridFontColor;
            // Sized before anything is found; entries for words Exist cannot locate stay 0, so the
            // reset pass also recolors letter 0.
            int[] firstLettersIdxs = new int[questions.Count];
            yield return new WaitForSeconds(0.1f);
            // A Done task gets no highlight, but the reset pass below still runs.
            if (currStatus != TaskResult.Status.Done) {
                for (int qi = 0; qi < questions.Count; qi++) {
                    int[] idxs;
                    if (findWordsLetterGrid.Exist(questions[qi].answerWord, out idxs)) {
                        firstLettersIdxs[qi] = idxs[0];
                        findWordsLetterGrid.LetterGrid[idxs[0]].GetComponentInChildren<ISunText>().DoColor(showColor, 0.5f);
                    }
                }
                yield return new WaitForSeconds(showTime);
            }
            // Fades each recorded first letter back to the normal grid color over one second.
            if (showTime > 0)
                for (int fi = 0; fi < firstLettersIdxs.Length; fi++)
                    findWordsLetterGrid.LetterGrid[firstLettersIdxs[fi]].GetComponentInChildren<ISunText>().DoColor(hideColor, 1f);
        }
        #endregion Hints_Effects
    }
}
