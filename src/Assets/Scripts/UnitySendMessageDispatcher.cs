using UnityEngine;

public class UnitySendMessageDispatcher
{
  public static void Dispatch(string name, string method, string message)
  {
    GameObject target = GameObject.Find(name);
    if (target != null)
    {
      // Don't send message to the GameObject if fail to find it otherwise UNITY editor will get blocked
      target.SendMessage(method, message);
    }
  }
}
