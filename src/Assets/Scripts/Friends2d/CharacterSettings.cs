using UnityEngine;

namespace Friends2d
{
  // What a character of the level is and says: the player, a friend (locked until its key is brought), a key to carry,
  // a bonus to pick up. Set on the character's object in the level.
  public class CharacterSettings : MonoBehaviour
  {
    [SerializeField]
    private string text = "";                // what the friend says when met (a key of the mini game's texts)
    public  string thanksText = "";          // what it says when its key is brought
    public  bool   isLocked;                 // blocks the way until its key is brought
    public  bool   isWasLocked;
    public  bool   isKey;                    // is carried in the inventory to a locked friend
    public  Transform key;                   // the key this friend waits for (the player: the key carried)
    public  bool   isPickImmediatly;         // picked up at touch (a bonus)
    public  bool   isTopFeet;                // the player can stand and jump on it
    public  int    healthScore;              // health given (taken when < 0) at touch
    public  int    point;                    // score given at touch
    public  string newSpriteName = "";       // sprite shown once unlocked
    public  AudioClip helloAudioClip;
    public  AudioClip thanksAudioClip;
    public  AudioClip newMusicClip;          // music played from this friend on
    public  float  musicVolume = -1f;
    [HideInInspector]
    public  int    enterInstanceId = -1;     // the player: the friend it is talking to

    public string Text
    {
      get => text;
      set => text = value;
    }
  }
}
