/*
 * Builds a self-contained particle emitter at runtime and lets callers tune it through a few
 * setters and fixed presets. CreateInstance makes a child GameObject with a ParticleSystem, and
 * PSystemSetup applies the defaults and caches the main, shape and velocity modules in fields.
 * SetProperties, the presets and SetColors later write through those cached module handles. Setup
 * and every preset except PresetFlyingStars end by stopping the system, then playing and pausing
 * it, so it sits at its start until Play is called.
 */
using UnityEngine;

namespace Cyvibex.Common
{
    public class CustomParticles : MonoBehaviour
    {
        /// <summary>
        /// Assigned only by CreateInstance, so a component added any other way leaves it null, and
        /// only Play, Pause and Stop check for that.
        /// </summary>
        ParticleSystem pSystem;
        /// <summary>
        /// Module handles filled in PSystemSetup; writing to them changes the live system, so
        /// SetProperties and the presets depend on setup having run.
        /// </summary>
        ParticleSystem.MainModule pMain;
        ParticleSystem.ShapeModule sh;
        ParticleSystem.VelocityOverLifetimeModule vel;

        /// <summary>
        /// The emitter is placed at the parent's origin; with a null parent it stays at the scene
        /// root, where localPosition equals world position.
        /// </summary>
        public static CustomParticles CreateInstance( Transform parentTrf, string particleTexture = "Textures/star" )
        {
            var go = new GameObject( "ParticleEmitter" );
            if ( parentTrf != null ) go.transform.SetParent( parentTrf );
            go.transform.localPosition = Vector3.zero;
            var instance = go.AddComponent<CustomParticles>();
            instance.pSystem = instance.gameObject.AddComponent<ParticleSystem>();
            // The ParticleSystem must exist before setup, because setup reads its modules and the
            // renderer Unity adds with it.
            instance.PSystemSetup( instance.pSystem, particleTexture );
            return instance;
        }

        public void SetProperties( float startLifetime, int startSpeed, float radius, Vector3 Vel, int rateOverTime = 15 )
        {
            pMain.startLifetime = startLifetime;
            pMain.startSpeed = startSpeed;
            // World simulation space keeps emitted particles where they were born when the parent
            // moves.
            pMain.simulationSpace = ParticleSystemSimulationSpace.World;
            sh.radius = radius;
            vel.x = Vel.x;
            vel.y = Vel.y;
            vel.z = Vel.z;
            vel.space = ParticleSystemSimulationSpace.World;
            var e = pSystem.emission;
            e.rateOverTime = rateOverTime;
        }
        /// <summary>
        /// Shortcut for straight vertical drift, e.g. velY 5 becomes velocity (0, 5, 0).
        /// </summary>
        public void SetProperties( float startLifetime, int startSpeed, float radius, float velY, int rateOverTime = 15 )
        {
            SetProperties( startLifetime, startSpeed, radius, new Vector3( 0, velY, 0 ), rateOverTime );
        }

        public void SetColors( Color startColor, Color endColor = default )
        {
            var col = pSystem.colorOverLifetime;

            // Transparent black, the default Color, means "no end colour", so passing exactly that
            // as endColor yields a constant startColor.
            if ( endColor != default )
            {
                Gradient grad = new Gradient();
                GradientColorKey[] gck = new GradientColorKey[2];
                GradientAlphaKey[] gak = new GradientAlphaKey[2];
                gck[0] = new GradientColorKey( startColor, 0f );
                gck[1] = new GradientColorKey( endColor, 1f );
                // Alpha comes from each colour's own a, so a start and end colour can also fade
                // opacity across the particle's life.
                gak[0] = new GradientAlphaKey( startColor.a, 0f );
                gak[1] = new GradientAlphaKey( endColor.a, 1f );
                grad.SetKeys( gck, gak );

                col.color = new ParticleSystem.MinMaxGradient( grad );
            }
            else
                col.color = startColor;
        }

        public void PresetFlyingStars()
        {
            // Changes no duration, so unlike the other presets it does not stop the system first.
            SetProperties( 3, 050, 50, new Vector3( -7, 0, 0 ), 70 );
        }
        public void PresetPointer()
        {
            // Stop comes first because Unity refuses to change duration while the system is
            // playing.
            pSystem.Stop();
            SetProperties( 1, 5, 0, 0, 70 );
            pMain.duration = 2;
            var startSize = pMain.startSize;
            startSize.constantMin = 25;
            startSize.constantMax = 25;
            pMain.startSize = startSize;
            // Overrides the Destroy action set in setup, so stopping this emitter keeps its
            // GameObject for reuse.
            pMain.stopAction = ParticleSystemStopAction.None;
            pSystem.Play( true );
            pSystem.Pause();
        }
        public void PresetSeaBattle()
        {
            pSystem.Stop();
            SetProperties( 1, 5, 0, 0, 60 );
            pMain.duration = 3;
            var startSize = pMain.startSize;
            startSize.constantMin = 35;
            // Start sizes are picked at random between 35 and 155, since setup switched startSize
            // to two-constant mode.
            startSize.constantMax = 155;
            pMain.startSize = startSize;
            var size = pSystem.sizeOverLifetime;
            // Size over lifetime is enabled here, and in PresetFlyStars and PresetSmoke, and stays
            // enabled if another preset is applied later.
            size.enabled = true;
            var sizeOverLifetime = size.size;
            sizeOverLifetime.constantMin = 5;
            sizeOverLifetime.constantMax = 50;
            size.size = sizeOverLifetime;

            pSystem.Play( true );
            pSystem.Pause();
        }
        public void PresetFlyStars()
        {
            pSystem.Stop();
            SetProperties( 0.8f, 5, 0, 0, 70 );
            pMain.duration = 1;
            var startSize = pMain.startSize;
            startSize.constantMin = 25;
            startSize.constantMax = 45;
            pMain.startSize = startSize;
            var size = pSystem.sizeOverLifetime;
            size.enabled = true;
            var sizeOverLifetime = size.size;
            sizeOverLifetime.constantMin = 25;
            sizeOverLifetime.constantMax = 45;
            size.size = sizeOverLifetime;

            pSystem.Play( true );
            pSystem.Pause();
        }

        public void PresetSmoke()
        {
            pSystem.Stop();
            SetProperties( 1, 35, 5, 5, 90 );
            pMain.duration = 2;
            var startSize = pMain.startSize;
            startSize.constantMin = 90;
            startSize.constantMax = 155;
            pMain.startSize = startSize;
            pMain.stopAction = ParticleSystemStopAction.None;
            var size = pSystem.sizeOverLifetime;
            size.enabled = true;
            var sizeOverLifetime = size.size;
            sizeOverLifetime.constantMin = 5;
            sizeOverLifetime.constantMax = 150;
            size.size = sizeOverLifetime;

            pSystem.Play( true );
            pSystem.Pause();
        }

        public void Play()
        {
            // Play(true) also starts particle systems on child objects.
            if ( pSystem != null ) pSystem.Play( true );
        }

        public void Pause()
        {
            if ( pSystem != null ) pSystem.Pause();
        }

        public void Stop()
        {
            if ( pSystem != null ) pSystem.Stop();
        }

        void PSystemSetup( ParticleSystem pSystem, string particleTexture )
        {
            pSystem.Stop();

            // -- main
            pMain = pSystem.main;
            pMain.duration = 4;
            pMain.startLifetime = 2.5f;
            pMain.startSpeed = 30;
            var startSize = pMain.startSize;

            startSize.mode = ParticleSystemCurveMode.TwoConstants;
            startSize.constantMin = 4f;
            startSize.constantMax = 25f;
            pMain.startSize = startSize;
            // Once stopped and its particles are gone, the whole emitter GameObject is destroyed
            // unless a preset changes this.
            pMain.stopAction = ParticleSystemStopAction.Destroy;

            // -- emission
            var emission = pSystem.emission;
            emission.rateOverTime = 15;

            // -- shape
            sh = pSystem.shape;
            sh.shapeType = ParticleSystemShapeType.Circle;
            sh.radius = 50;
            sh.enabled = true;

            // -- Velocity
            vel = pSystem.velocityOverLifetime;
            vel.space = ParticleSystemSimulationSpace.Local;
            vel.y = -70;
            vel.enabled = true;

            // -- Rotation Over Time
            var rot = pSystem.rotationOverLifetime;
            rot.z = 1.5f;
            rot.enabled = true;

            // -- Color and Alpha
            var col = pSystem.colorOverLifetime;
            Gradient grad = new Gradient();
            // Alpha holds at 1 until 20% of a particle's life, then fades to 0 at its end; the
            // colour stays white so the start colour shows through.
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey( Color.white, 0.0f ), new GradientColorKey( Color.white, 1.0f ) },
                new GradientAlphaKey[] { new GradientAlphaKey( 1.0f, 0.2f ), new GradientAlphaKey( 0.0f, 1.0f ) }
            );
            col.color = grad;
            col.enabled = true;

            // -- Renderer
            var r = GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Billboard;
            r.sortMode = ParticleSystemSortMode.OldestInFront;
            // The path is relative to a Resources folder, without extension, e.g. the default
            // "Textures/star".
            var tex = (Texture2D) Resources.Load( particleTexture );
            if ( tex != null )
            {
                // Reading r.material gives this renderer its own material instance, so the shader
                // and texture change affects only this emitter.
                var mat = r.material;
                mat.shader = Shader.Find( "Legacy Shaders/Particles/Alpha Blended" );
                mat.mainTexture = tex;
            }
            else Utils.Dbg.LogWarning( "!!! There is no texture by path=" + particleTexture );

            // Playing and then pausing leaves the system ready but idle until Play is called.
            pSystem.Play( true );
            pSystem.Pause();
        }
    }
}
