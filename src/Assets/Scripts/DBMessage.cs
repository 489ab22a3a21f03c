/*
 * Holds one chat message's stored fields, tied at construction to the id of the chat room it
 * belongs to.
 */
using System;

public class DBMessage
{
    protected string id;
    public string Id { get { return id; } }

    private string path_to_message;
    public string PathToMessage { get { return path_to_message; } }

    public long created_at;
    public long updated_at; 
    public bool is_viewed;  
    public int edited;      
    public MessageType type;   

    public string text = string.Empty;     
    public string from = string.Empty;

    public int task_id;         
    public string path_to_media;        

   

    public enum MessageType
    {
        Text,
        Sticker,
        Media,
        TaskMedia
    }

    /// <summary>
    /// The room id is kept as the message path. The id is set only for a non-empty messageId and
    /// otherwise stays null.
    /// </summary>
    public DBMessage(string charRoomId, string messageId = "")
    {
        path_to_message = charRoomId;
        if (!String.IsNullOrEmpty(messageId))
        {
            this.id = messageId;
        }
    }
}
