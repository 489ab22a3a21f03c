/*
 * Holds one user's stored fields. The id is fixed at construction and read-only, and codes and
 * groups start as empty collections rather than null.
 */
using System.Collections.Generic;

public class DBUser
{
    private string id;
    public string Id { get { return id; } }

    public List<string> codes = new List<string>();
    public string name;
    public string icon_path;
    public Dictionary<string, object> groups = new Dictionary<string, object>();
    public UserType type;
    public long reg_date;
    public bool verified;

    /// <summary>
    /// Omitted arguments give an empty name, an empty icon path and UserType.Default.
    /// </summary>
    public DBUser(string id, string name = "", string iconPath = "", UserType type = UserType.Default)
    {
        this.id = id;
        this.name = name;
        this.icon_path = iconPath;
        this.type = type;
    }

    public enum UserType
    {
        Default,
        Anonymous,
        Teacher,
        Admin
    }
}
