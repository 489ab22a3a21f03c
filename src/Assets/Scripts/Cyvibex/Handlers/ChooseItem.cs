using System;
using UnityEngine;

namespace Cyvibex.Handlers
{
  /// <summary>
  /// Class that allows to work with users choises
  /// </summary>
  public class ChooseItem
  {
    /// <summary>
    /// The id and correct fields are readonly, so they are fixed once a constructor returns.
    /// </summary>
    private readonly int id;
    private readonly bool correct;

    /// <summary>
    /// link to wich object is tied with element
    /// </summary>
    private object obj;

    /// <summary>
    /// text near picture if any
    /// </summary>
    public string imageText;

    public string imagePath;

    public Color color;

    /// <summary>
    /// The parameterless constructor leaves correct false and imagePath and imageText null.
    /// </summary>
    public ChooseItem()
    {
      id = 0;
      obj = null;
    }

    /// <summary>
    /// Initializes ChooseItem with associated object
    /// </summary>
    public ChooseItem(int itemId, object itemObj, bool correctFlag = false, Color c = new Color(), string pathToMedia = "")
    {
      id = itemId;
      obj = itemObj;
      correct = correctFlag;
      // An omitted colour arrives as default Color, all channels zero, so the item is transparent
      // black.
      color = c;
      imagePath = pathToMedia;
    }

    /// <summary>
    /// id of the item
    /// </summary>
    public int Id
    {
      get { return id; }
    }

    /// <summary>
    /// tied object
    /// </summary>
    public object Object
    {
      get { return obj; }
    }

    /// <summary>
    /// returns true if item is correct answer
    /// </summary>
    public bool Correct
    {
      get { return correct; }
    }
  }
}
