using UnityEngine;

namespace Cyvibex.TaskScripts.Common {
public class BackgroundImageScript : CyvibexController {
	Cyvibex.Models.TaskParts.BackgroundImage bgImageScrt;

	Texture2D bgTexture = null;
	// is used in tasks to check if texture is loaded and ok to continue with other things
	// add stage in types, if neede to depend on the, but so far just use this
	bool bgTextureLoaded = false;
	public bool isBgTextureLoaded {
		get {
			return bgTextureLoaded;
		}
	}

	static GameObject bgImageObj;

	public static BackgroundImageScript instance = null;

	/// <summary>
	/// Created lazily on first access; after DestroyGO clears instance, the next access builds a
	/// fresh shared object.
	/// </summary>
	public static BackgroundImageScript Instance {
		get {
			if (instance == null)
			{
				instance = CreateGO().GetComponent<BackgroundImageScript>();
			}
			return instance;
		}
	}

	/// <summary>
	/// The object is also kept in the static bgImageObj, which InitWithTask reparents, so Instance
	/// must have been read before InitWithTask runs.
	/// </summary>
	static GameObject CreateGO() {
		bgImageObj = new GameObject("SharedBackgroundImage", 
			new System.Type[] { typeof(BackgroundImageScript) });
		bgImageObj.transform.SetParent(oObjects.transform);
		return bgImageObj;
	}

	/// <summary>
	/// Unlike Instance, this never creates the object and returns null when there is none.
	/// </summary>
	public static GameObject isGameObject {
		get {
			if (instance == null) {
				return null;
			}
			return instance.gameObject;
		}
	}

	public static void DestroyGO() {
		if (instance != null && instance.gameObject != null) {
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	private void OnDestroy()
	{
	}

	GameObject bgSprObj = null;

	// extends the background above the image when it does not cover the screen height
	Transform overlayTrf = null;

	public void InitWithTask(Cyvibex.Models.TaskParts.BackgroundImage bgImage, Vector3 taskObjPos, Transform parentTrf = null, bool isNoBgImage = false) {
		if (parentTrf == null) {
			bgImageObj.transform.SetParent(_LessonScene.transform);
		}
		else {
			bgImageObj.transform.SetParent(parentTrf);
		}
		// move it below everything
		taskObjPos.z = -0.4f;
		bgImageObj.transform.localPosition = taskObjPos;

		// set when trying to load from path
		bgTextureLoaded = false;
		if (bgImage == null)
		{
			// no background image in the lesson json
			return;
		}

		bool isSameImage = bgImage.Equals(bgImageScrt);

		Lesson lesson = _LessonScene.lesson;
		
		// Path priority: the task's bgPath, then the lesson's sharedBgImagePath, then its
		// imagePath. isNoBgImage suppresses only the two lesson-level fallbacks, never an explicit
		// bgPath.
		if (!string.IsNullOrEmpty(bgImage.bgPath) ||
			((!string.IsNullOrEmpty(lesson.sharedBgImagePath) || !string.IsNullOrEmpty(lesson.imagePath)) && !isNoBgImage))
		{
			string loadBgPath = !string.IsNullOrEmpty(bgImage.bgPath) ? bgImage.bgPath : (!string.IsNullOrEmpty(lesson.sharedBgImagePath) ? lesson.sharedBgImagePath : lesson.imagePath);
			if (bgImageScrt == null ||
				(loadBgPath != bgImageScrt.bgPath ||
				isSameImage == false)
			) {
				// Must be assigned before GetTexture, because the callback reads scaleHeight, fit
				// and anchor from it.
				bgImageScrt = bgImage;	// needed for "IsTaskLoaded"
				Cyvibex.IO.Storage.GetTexture(loadBgPath, BackgroundTextureLoaded);
			}
			else {
				// the path is the same, texture is already cached, lets not load it again
				bgTextureLoaded = true;
				mainScript.HideLoadingIndicatorSimple();
			}
		}
		else
		{
			// Nothing to load: marked loaded so waiting tasks can continue.
			bgTextureLoaded = true;
			mainScript.HideLoadingIndicatorSimple();
		}
	}

	// drop loaded texture 
	public Texture2D BgTexture {
		get {
			return bgTexture;
		}
	}

	/// <summary>
	/// Load callback. The texture is stored before the check. "this == null" uses Unity's equality,
	/// which is true once the component was destroyed while the load was pending.
	/// </summary>
	void BackgroundTextureLoaded(Texture2D tex)
	{
		bgTexture = tex;
		if (this == null)
		{
			Debug.LogWarning("Background image object has already been destroyed, doing nothing.");
			return;
		}
		Vector2 displaySD = new Vector2(ScreenWidth, ScreenHeight);
		if (bgTexture != null)
		{
			float height = bgTexture.height;
            float width = bgTexture.width;
            float aspectRatio = width / height;
			// Old sprite and overlay are removed first, so repeated loads do not stack copies.
			if (bgSprObj != null)
			{
				Destroy(bgSprObj);
			}
			if (overlayTrf != null)
			{
				Destroy(overlayTrf.gameObject);
			}
			Vector2 pos = Vector2.zero;
			Vector3 spriteBounds;
			if (bgImageScrt.scaleHeight)
			{
				// Fits the screen width and keeps the aspect ratio. Example: a 1024x512 texture on
				// a 1920 wide screen gives 1921 x 961.
				bgSprObj = TaskUtils.CreateSpriteQuad(bgTexture, new Vector2(displaySD.x+1, bgTexture.height*displaySD.x/bgTexture.width+1), null, "");
				spriteBounds = bgSprObj.AddComponent<BoxCollider>().size;
			}
			else
			{
				// background anchor
				if (string.IsNullOrEmpty(bgImageScrt.fit)) {
					// Any value other than width, height or stretch falls through to the aspect
					// comparison below.
					bgImageScrt.fit = "best";
				}
				if (bgImageScrt.fit == "width") {
					// fit to width
					bgSprObj = TaskUtils.CreateSpriteQuad(bgTexture, new Vector2(displaySD.x + 1, bgTexture.height*displaySD.x/bgTexture.width + 1), null, "");
				}
				else if (bgImageScrt.fit == "height") {
					// fit to height
					bgSprObj = TaskUtils.CreateSpriteQuad(bgTexture, new Vector2(bgTexture.width*displaySD.y/bgTexture.height + 1, displaySD.y + 1), null, "");
				}
				else if (bgImageScrt.fit == "stretch") {
					// stretch
					bgSprObj = TaskUtils.CreateSpriteQuad(bgTexture, new Vector2(displaySD.x + 1, displaySD.y + 1), null, "");
				}
				else if (aspectRatio / safeAspect >= 1){
					// fit to height
					bgSprObj = TaskUtils.CreateSpriteQuad(bgTexture, new Vector2(bgTexture.width*displaySD.y/bgTexture.height + 1, displaySD.y + 1), null, "");
				}
				else {
					// fit to width
					bgSprObj = TaskUtils.CreateSpriteQuad(bgTexture, new Vector2(displaySD.x + 1, bgTexture.height*displaySD.x/bgTexture.width + 1), null, "");
				}
				spriteBounds = bgSprObj.AddComponent<BoxCollider>().size;

				// Only this branch uses the anchor. scaleHeight sprites stay at local zero.
				pos = TaskUtils.PositionFromAnchor(bgImageScrt.anchor, 
				new Vector2(ScreenWidth, ScreenHeight), spriteBounds);
			}

			bgSprObj.transform.SetParent(this.transform);
			bgSprObj.name = "background";
			bgSprObj.transform.localPosition = new Vector3(pos.x, pos.y, 0f);

			// A sprite shorter than the screen gets a solid strip above it, colored from one pixel
			// sampled pixelShift inside the top edge. Example: padding 40 gives pixelShift 10.
			if (spriteBounds.y < ScreenHeight) {
				// skip edge pixel line, since it might have some transparency
				int pixelShift = (int)(padding/4);
				Texture2D exRect = TaskUtils.CreateTexture2x2(bgTexture.GetPixel(pixelShift, (int)height - pixelShift));
				var exRectDims = new Vector2(
					ScreenWidth + padding,
					(ScreenHeightUnSafe/2) - ((pos.y + spriteBounds.y/2) + objectsPosYoffset) + (pixelShift * 2)
				);
				overlayTrf = TaskUtils.CreateSpriteQuad(exRect, exRectDims, null, "").transform;
				overlayTrf.name = "bgdExTop";
				overlayTrf.SetParent(transform);
				// The strip's center sits half its height above ScreenHeight/2, so its lower edge
				// lies at ScreenHeight/2.
				overlayTrf.localPosition = new Vector3(0, ScreenHeight/2 + exRectDims.y/2, -0.2f);
			}
			
			bgTextureLoaded = true;
			mainScript.HideLoadingIndicatorSimple();
			// unload latest home background
			UnloadHomeBackground();
		}
		else
		{
			// A failed load still counts as loaded so tasks do not wait forever. The indicator is
			// hidden in both branches.
			bgTextureLoaded = true;
		}
		mainScript.HideLoadingIndicatorSimple();
	}
}
}
