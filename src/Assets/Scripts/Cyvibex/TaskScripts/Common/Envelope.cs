/*
 * Shows an envelope built from three sliced sprites: an image slides into it again and again, and
 * then it flies off toward the parent's right edge. CreateInstance loads the prefab, parents it
 * and runs Init, which reads the sprite size and the size of the parent's collider. SetImage must
 * follow before any animation, because it scales and places the image and works out the start and
 * end positions. StartAnimation loops the filling sequence while IsAnim is true. FinishAnimation
 * cuts that loop short and plays the send sequence, and after it the callbacks given to OnEnd run
 * once.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace Cyvibex.TaskScripts.Common
{
    public class Envelope : MonoBehaviour
    {
        private Transform transf;
        private Transform envBackTrf;
        private Transform envFrontTrf;
        private Transform envAngTrf;

        private Vector2 _size;
        public Transform Transf { get { return this.transf; } }
        /// <summary>
        /// Setting Size resizes all three sprites alike. SetImage scales the image from this width,
        /// so set Size before SetImage.
        /// </summary>
        public Vector2 Size { 
            get { return _size; } 
            set {
                this._size = value;
                this.envBackTrf.GetComponent<tk2dSlicedSprite>().dimensions = this._size;
                this.envFrontTrf.GetComponent<tk2dSlicedSprite>().dimensions = this._size;
                this.envAngTrf.GetComponent<tk2dSlicedSprite>().dimensions = this._size;
            }
        }

        private Vector2 parentSize;
        private float padding;

        private Transform _imageForShareTrf;

        private Vector3 imageStartPos;
        private Vector3 imageEndPos;
        private Vector3 envelopeStartPos;
        private Vector3 envelopeEndPos;
        
        private bool isAnim;
        public bool IsAnim {
            get { return this.isAnim; }
        }

        private Coroutine AnimationOfEnvelopFillingCo;

        /// <summary>
        /// The parent is set before AddComponent so that Init can read the parent's BoxCollider.
        /// Without a parent, parentSize stays zero.
        /// </summary>
        public static Envelope CreateInstance(string Name = "", Transform parentTrf = null) {
            var gameObject = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/Common/Envelope"));

            if (Name != null) {
                gameObject.name = Name;
            }

            if (parentTrf != null) {
                gameObject.transform.SetParent(parentTrf);
            }

            var envelope = gameObject.AddComponent<Envelope>();

            envelope.Init();

            return envelope;
        }

        /// <summary>
        /// For example, an envelope 200 wide and an image 400 wide give a scale of 0.45, so the
        /// image becomes 180 wide, 90% of the envelope. The image starts half its scaled height
        /// above the centre and ends its height / 2.75 below it.
        /// </summary>
        public void SetImage(GameObject imageObjForShare, Vector2 size) {
            imageObjForShare.transform.SetParent(this.transf);
            
            float scale = this._size.x / size.x * 0.9f;

            this._imageForShareTrf = imageObjForShare.transform;
            this._imageForShareTrf.localScale *= scale;
            size *= scale;

            this.imageStartPos = new Vector3(0, size.y / 2, -0.5f);
            this.imageEndPos = new Vector3(0, -size.y / 2.75f, -0.5f);

            this.envelopeStartPos = this.transf.localPosition;
            // The target is the parent's right edge, moved in by 0.4 of the padding, at the
            // envelope's own depth.
            this.envelopeEndPos = new Vector3(this.parentSize.x / 2 - this.padding * 0.4f, 0, this.envelopeStartPos.z);

            this._imageForShareTrf.localPosition = this.imageStartPos;
            // The image stays hidden until the filling animation fades it in.
            this._imageForShareTrf.GetComponent<Renderer>().enabled = false;
        }

        private void Init() {
            this.transf = base.transform;
            this.envBackTrf = this.transf.Find("env_back");
            this.envFrontTrf = this.transf.Find("env_front");
            this.envAngTrf = this.transf.Find("env_ang");
            this._size = this.envBackTrf.GetComponent<tk2dSlicedSprite>().dimensions;

            if (this.transf.parent != null) {
                this.parentSize = this.transf.parent.GetComponent<BoxCollider>().size;
            }
            this.padding = CyvibexController.padding;

            this.Open();
        }

        /// <summary>
        /// Open shows the back and the front with the flap hidden. Close hides the back and shows
        /// the front and the flap.
        /// </summary>
        private void Open() {
            this.envBackTrf.GetComponent<Renderer>().enabled = true;
            this.envFrontTrf.GetComponent<Renderer>().enabled = true;
            this.envAngTrf.GetComponent<Renderer>().enabled = false;
        }

        private void Close() {
            this.envBackTrf.GetComponent<Renderer>().enabled = false;
            this.envFrontTrf.GetComponent<Renderer>().enabled = true;
            this.envAngTrf.GetComponent<Renderer>().enabled = true;
        }

        public void StartAnimation()
        {
            this.isAnim = true;
            this.AnimationOfEnvelopFillingCo = StartCoroutine(this.AnimationOfEnvelopFilling());
        }

        /// <summary>
        /// The loop checks the flag only at the top of each cycle, so the current cycle plays to
        /// its end.
        /// </summary>
        public void StopAnimation() {
            this.isAnim = false;
        }

        public delegate void AnimEnd();

        /// <summary>
        /// Subscribers are added through OnEnd.
        /// </summary>
        public event AnimEnd _OnAnimEnd;

        public void OnEnd(AnimEnd callback) {
            _OnAnimEnd += callback;
        }

        /// <summary>
        /// IsAnim stays true while sending. DOKill stops, without completing, only the tweens whose
        /// target is the envelope transform. Image fades and moves already started keep running.
        /// Returns this so OnEnd can be chained.
        /// </summary>
        public Envelope FinishAnimation()
        {
            this.isAnim = true;
            
            if (this.AnimationOfEnvelopFillingCo != null)
            {
                this.StopCoroutine(this.AnimationOfEnvelopFillingCo);
            }
            this.transf.DOKill(false);
            StartCoroutine(this.AnimationOfEnvelopSend());

            return this;
        }

        private void OnDestroy() {
            this.isAnim = false;
        }

        private IEnumerator AnimationOfEnvelopFilling()
        {
            // The material fades to zero while the renderer is still off, so the image first shows
            // transparent and then fades in.
            this._imageForShareTrf.GetComponent<MeshRenderer>().materials[0].DOFade(0, 0.1f);
            yield return new WaitForSeconds(0.3f);

            this._imageForShareTrf.GetComponent<Renderer>().enabled = true;

            // The waits in one cycle add up to about 4.4 seconds: 0.3 + 0.5 + 1.5 + 0.5 + 0.25 +
            // 1.25 + 0.1.
            while (this.isAnim)
            {
                this._imageForShareTrf.GetComponent<MeshRenderer>().materials[0].DOFade(1, 0.3f);
                yield return new WaitForSeconds(0.3f);

                yield return new WaitForSeconds(0.5f);

                // The image slides into the envelope, and the 1.5 s wait covers the 1 s move.
                this._imageForShareTrf.DOLocalMove(this.imageEndPos, 1f);

                yield return new WaitForSeconds(1.5f);

                this.Close();
                yield return new WaitForSeconds(0.5f);

                this._imageForShareTrf.GetComponent<MeshRenderer>().materials[0].DOFade(0, 0.1f);
                yield return new WaitForSeconds(0.25f);

                // Shakes the envelope around z by up to 15 degrees for one second. Then everything
                // is reset so the next cycle starts from the same pose.
                this.transf.DOPunchRotation(new Vector3 (0f, 0f, 15f), 1f, 10, 1.0f);
                yield return new WaitForSeconds(1.25f);
                this.Open();
                this._imageForShareTrf.localPosition = this.imageStartPos;
           
                this.transf.localRotation = Quaternion.identity;
                this.transf.DOScale(1f, 0.05f);
                this.transf.localPosition = this.envelopeStartPos;

                yield return new WaitForSeconds(0.1f);
            }
        }

        private IEnumerator AnimationOfEnvelopSend()
        {
            // The envelope snaps back to its start pose first, so the send begins from the same
            // place even after a fill cycle was cut short.
            this._imageForShareTrf.GetComponent<Renderer>().enabled = false;
            this.Close();
            
            this.transf.localRotation = Quaternion.identity;
            this.transf.DOScale(1f, 0.05f);
            this.transf.localPosition = this.envelopeStartPos;

            yield return new WaitForSeconds(0.3f);

            // Over 0.6 s the envelope moves to envelopeEndPos, shrinks to 2% and turns 90 degrees.
            this.transf.DOLocalMove(this.envelopeEndPos, 0.6f);
            this.transf.DOScale(0.02f, 0.6f);
            this.transf.DOLocalRotate(new Vector3(0, 0, 90), 0.6f);

            yield return new WaitForSeconds(2f);

            // The callbacks are cleared after they run, so a second FinishAnimation runs none
            // unless OnEnd is called again.
            if (_OnAnimEnd != null)
            {
                _OnAnimEnd();
                _OnAnimEnd = null;
            }
        }
    }
}
