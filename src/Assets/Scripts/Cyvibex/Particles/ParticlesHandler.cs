/*
 * Moves a particle emitter right from x = 0 at 400 units per second and stops it once it passes
 * half the screen width. StartHorizontalEmission resets the position and starts playback.
 */
using UnityEngine;

using Cyvibex.Common;
namespace Cyvibex.Particles
{
	public class ParticlesHandler : MonoBehaviour {


		private CustomParticles emitter;
		private Vector3 pos;
		private float halfScreenWidth;

		// Use this for initialization
		void Awake () {
			halfScreenWidth = CyvibexController.ScreenWidth/2;
			emitter = gameObject.GetComponentInChildren<CustomParticles>();
		}
	
		// Update is called once per frame
		void Update () {
			pos.x += Time.deltaTime * 400;

			// Past the edge, Stop is called on every frame until a new start resets x.
			if (pos.x > halfScreenWidth)
			{
				emitter.Stop();
				return;
			}

			this.transform.position = pos;
		}

		public void StartHorizontalEmission () {
			StartHorizontalEmission (0);
		}

		public void StartHorizontalEmission (float posY) {
			pos = transform.position;
			pos.x = 0;
			pos.y = posY;
			transform.position = pos;
			emitter.Play();
		}
	}
}
