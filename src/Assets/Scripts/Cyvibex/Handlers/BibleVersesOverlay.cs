/*
 * Full-screen overlay that lists Bible verses in a scrolling column between a top and a bottom
 * bar, closed by a back button. Awake finds the verse container and makes sure it has a
 * ScrollingHandler; Start scales the background and bars to the screen and places the back button.
 * ShowVerses instantiates one prefab per verse, stacks the verse and reference texts downward
 * while summing contentHeight, and passes that height to the scroller. Update drives the scroller
 * and closes the overlay on a back-button click, and Cleanup unpauses the current task, destroys
 * the verse objects and resets the height.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Bible;

namespace Cyvibex.Handlers
{
	public class BibleVersesOverlay : CyvibexController
	{
        ScrollingHandler scroller;
        /// <summary>
        /// Running total of stacked height, kept across ShowVerses calls until Cleanup resets it.
        /// </summary>
        float contentHeight = 0f;
        tk2dClippedSprite topSprite;
        tk2dClippedSprite btmSprite;
        GameObject bibleVersesContainer;
        GameObject bibleVersePrefab;
        /// <summary>
        /// Set when a press lands on BackButton; a release counts as a click only while it is set.
        /// </summary>
        bool isClickBackButton = false;

		void Awake()
		{
            // Searched scene-wide by name, whereas Cleanup looks up BibleVerses among this
            // object's children.
            bibleVersesContainer = GameObject.Find("BibleVerses");
            bibleVersePrefab = transform.Find("BibleVersePrefab").gameObject;
            scroller = bibleVersesContainer.GetComponent<ScrollingHandler>();
            if (!scroller)
            {
                scroller = bibleVersesContainer.AddComponent<ScrollingHandler>();
            }
		}

		void Start()
		{
			tk2dClippedSprite spGreyOverlayBG = this.GetComponent<tk2dClippedSprite>();
            topSprite = transform.Find("TopOverlay").gameObject.GetComponent<tk2dClippedSprite>();
            btmSprite = transform.Find("BottomOverlay").gameObject.GetComponent<tk2dClippedSprite>();
            BoxCollider boxCollider = spGreyOverlayBG.boxCollider;
            Vector3 scale = spGreyOverlayBG.scale;
            // Multiplies the current scale by screen size over collider size so the grey
            // background covers the screen; both bars get the same scale.
            scale.x *= ScreenWidth / boxCollider.size.x;
            scale.y *= ScreenHeight / boxCollider.size.y;
            spGreyOverlayBG.scale = scale;
            topSprite.scale = scale;
            btmSprite.scale = scale;

            var backBtn = transform.Find("BottomOverlay/BackButton").gameObject;
            var btmBoxCol = btmSprite.boxCollider;
            var pos = backBtn.transform.position;
            // Centres the back button vertically in the bottom bar: with screen height 1000 and a
            // bar collider 120 high, y = -440.
            pos.y = -ScreenHeight / 2 + btmBoxCol.size.y / 2;
            backBtn.transform.position = pos;
		}
        void Update()
        {
            if (scroller != null)
            {
                scroller.ScrollController();
            }
            // Frames in which the scroller reports scrolling ignore clicks, so a drag that ends on
            // the button does not close the overlay.
            if (scroller.didScrolling) return;
            
            RaycastHit hit;
            // A close needs both the press and the release to hit BackButton.
            if (Input.GetMouseButtonDown(0))
            {
                Physics.Raycast(Camera.main.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance);
                if (hit.collider != null)
                {
                    if (hit.collider.gameObject.name == "BackButton")
                    {
                        isClickBackButton = true;
                    }
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                Physics.Raycast(Camera.main.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance);
                if (hit.collider != null)
                {
                    if (hit.collider.gameObject.name == "BackButton" && isClickBackButton)
                    {
                        // The task is unpaused and the verses cleared before the overlay is
                        // hidden.
                        soundControl.PlayNewAudioOnce(soundControl.buttonClickUp);
                        Cleanup();
                        gameObject.SetActive(false);
                        isClickBackButton = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the verses overlay.
        /// </summary>
        public void ShowVerses(BibleVerse[] verses)
        {
            // Calling Start here assigns topSprite and btmSprite, which are read at the end of
            // this method, even if Unity has not run Start yet; it also runs the screen scaling
            // again.
            this.Start();

            float contentWidth = CyvibexController.ScreenWidth - CyvibexController.padding * 2;
            for (int i = 0; i < verses.Length; i++)
            {
                //Make text field
                GameObject versePrefab = Object.Instantiate(bibleVersePrefab);
                versePrefab.name = "BibleVerse";
                GameObject verseObject = versePrefab.transform.Find("Verses").gameObject;
                ISunText verseText = verseObject.GetComponent<ISunText>();
                Vector2 tmpvSize = verseText.TextContainerSize;
                tmpvSize.x = contentWidth;
                verseText.TextContainerSize = tmpvSize;
                // Turns the literal characters backslash-r-backslash-n in the text into real line
                // breaks.
                verseText.text = verses[i].text.Replace("\\r\\n", "\n");
                Vector3 tmpvPosition = verseObject.transform.localPosition;
                // Each text is placed at the current negative height, then adds its height plus
                // padding. Example with padding 10, a verse 100 high and a reference 30 high:
                // verse at 0, reference at -110, next verse at -160 after the gap between verses.
                tmpvPosition.y = -contentHeight;
                tmpvPosition.z = -1;
                verseObject.transform.localPosition = tmpvPosition;
                contentHeight += verseText.preferredHeight + padding;

                GameObject reference = versePrefab.transform.Find("Reference").gameObject;
                ISunText referenceText = reference.GetComponent<ISunText>();
                Vector2 tmpreferenceSize = referenceText.TextContainerSize;
                tmpreferenceSize.x = contentWidth;
                referenceText.TextContainerSize = tmpreferenceSize;
                referenceText.text = verses[i].reference;
                Vector3 tmpreferencePosition = reference.transform.localPosition;
                // Puts the reference one padding in from the right screen edge.
                tmpreferencePosition.x = (ScreenWidth / 2) - padding;
                tmpreferencePosition.y = -contentHeight;
                tmpreferencePosition.z = tmpvPosition.z;
                reference.transform.localPosition = tmpreferencePosition;
                contentHeight += referenceText.preferredHeight + padding;

                //Add some space between versices
                if (i < verses.Length - 1)
                {
                    contentHeight += padding;
                }

                //add content to scroll
                versePrefab.transform.parent = bibleVersesContainer.transform;

                // The prefab root is reset to y 0, so the vertical stacking comes only from the
                // child offsets set above.
                Vector3 tmpposition = versePrefab.transform.localPosition;
                tmpposition.z = -1;
                tmpposition.y = 0f;
                versePrefab.transform.localPosition = tmpposition;
            }
            // The visible area is the screen minus both bars; offsetY is the top of that area.
            float maxContentSize = ScreenHeight - (topSprite.boxCollider.size.y + btmSprite.boxCollider.size.y);
            float offsetY = ScreenHeight / 2 - topSprite.boxCollider.size.y;
            scroller.InitScroll();
            scroller.UpdateScroll(contentHeight, 0, offsetY, maxContentSize, 0.0f, 0.0f, 0.0f, 0.0f);
            scroller.SetStartPos();
        }
        /// <summary>
        /// Cleanup
        /// </summary>
        public void Cleanup()
        {
            TaskScript currentTaskScript = _LessonScene.GetCurrentTaskScript();
            if (currentTaskScript != null)
            {
                currentTaskScript.SetPause(false);
            }
            Transform bibleVersesContainer = transform.Find("BibleVerses");
            // Indexing by i while destroying works because Destroy removes objects only at the end
            // of the frame, so childCount does not change during the loop.
            for (int i = 0; i < bibleVersesContainer.childCount; i++)
            {
                Destroy(bibleVersesContainer.GetChild(i).gameObject);
            }
            // The next ShowVerses starts stacking from the top again.
            contentHeight = 0;
        }
	}
}
