/*
 * Holds one chat room's stored fields. The id is fixed by the constructor and read-only afterward,
 * while the other fields are public and start at empty or default values.
 */
using System.Collections.Generic;

public class DBChatRoom
{
    private string id;
    public string Id { get { return id; } }

    public string owner = string.Empty;
    public string title = string.Empty;
    public string description = string.Empty;
    public string icon_path = string.Empty;
    public ChatRoomType type = ChatRoomType.Private;
    public Dictionary<string, object> members = new Dictionary<string, object>();
    public long last_update;
    public bool hidden;

    public DBChatRoom(string id)
    {
        this.id = id;
    }

    public enum ChatRoomType
    {
        Task,
        Private,
        Public,
        Johnny5
    }
}
