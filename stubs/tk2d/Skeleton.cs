// Stands in for 2D Toolkit (tk2d): first declarations; the tk2d stand-in files fill them.
public partial class tk2dBaseSprite : UnityEngine.MonoBehaviour { }
public partial class tk2dSprite : tk2dBaseSprite { }
public partial class tk2dSlicedSprite : tk2dBaseSprite { }
public partial class tk2dClippedSprite : tk2dBaseSprite { }
public partial class tk2dTiledSprite : tk2dBaseSprite { }
public partial class tk2dSpriteAnimator : UnityEngine.MonoBehaviour { }
public partial class tk2dUIMask : UnityEngine.MonoBehaviour { }
public partial class tk2dTileMap : UnityEngine.MonoBehaviour { }
