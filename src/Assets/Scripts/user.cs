/*
 * Provides one lazily created User shared by all callers, with a fixed identifier and no lesson
 * ever done.
 */
using Cyvibex.Utils;

public class User {

  private int id;
  private static User current;


  public static User GetCurrent() {
    if (current == null) {
      current = new User();
    }
    return current;
  }


  public string GetIdentifier() {
    return "default";
  }


  public bool IsLessonDone(Lesson lesson) {
    return false;
  }

}
