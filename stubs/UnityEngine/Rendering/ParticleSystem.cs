// Stands in for Unity (UnityEngine): ParticleSystem with its modules and ParticleSystemRenderer; they keep their settings and the
// play state (nothing is simulated or drawn).
using System;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
		Custom = 2,
	}

	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		Curve = 1,
		TwoCurves = 2,
		TwoConstants = 3,
	}

	public enum ParticleSystemGradientMode
	{
		Color = 0,
		Gradient = 1,
		TwoColors = 2,
		TwoGradients = 3,
		RandomColor = 4,
	}

	public enum ParticleSystemShapeType
	{
		Sphere = 0,
		Hemisphere = 2,
		Cone = 4,
		Box = 5,
		Mesh = 6,
		Circle = 10,
		SingleSidedEdge = 12,
		Rectangle = 18,
	}

	public enum ParticleSystemStopAction
	{
		None = 0,
		Disable = 1,
		Destroy = 2,
		Callback = 3,
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1,
	}

	public enum ParticleSystemRenderMode
	{
		Billboard = 0,
		Stretch = 1,
		HorizontalBillboard = 2,
		VerticalBillboard = 3,
		Mesh = 4,
		None = 5,
	}

	public enum ParticleSystemSortMode
	{
		None = 0,
		Distance = 1,
		OldestInFront = 2,
		YoungestInFront = 3,
	}

	[RequireComponent(typeof(ParticleSystemRenderer))]
	public partial class ParticleSystem : Component
	{
		// A value that is a constant, or a random one between two constants.
		public struct MinMaxCurve
		{
			/// <summary>
			/// Only constants are held: unlike Unity's MinMaxCurve, this one has no curves, so the
			/// Curve and TwoCurves modes carry no curve data in this stub.
			/// </summary>
			public ParticleSystemCurveMode mode { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }

			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = 0;
				constantMax = constant;
				curveMultiplier = 0;
			}

			public MinMaxCurve(float min, float max)
			{
				mode = ParticleSystemCurveMode.TwoConstants;
				constantMin = min;
				constantMax = max;
				curveMultiplier = 0;
			}

			public float constant { get { return constantMax; } set { constantMax = value; } }

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		// A colour or gradient, one or a random pick of two.
		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
			public Gradient gradientMin { get; set; }
			public Gradient gradientMax { get; set; }

			public MinMaxGradient(Color color)
			{
				mode = ParticleSystemGradientMode.Color;
				colorMin = default(Color);
				colorMax = color;
				gradientMin = null;
				gradientMax = null;
			}

			public MinMaxGradient(Gradient gradient)
			{
				mode = ParticleSystemGradientMode.Gradient;
				colorMin = default(Color);
				colorMax = default(Color);
				gradientMin = null;
				gradientMax = gradient;
			}

			public MinMaxGradient(Color min, Color max)
			{
				mode = ParticleSystemGradientMode.TwoColors;
				colorMin = min;
				colorMax = max;
				gradientMin = null;
				gradientMax = null;
			}

			public Color color { get { return colorMax; } set { colorMax = value; } }
			public Gradient gradient { get { return gradientMax; } set { gradientMax = value; } }

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}

			public static implicit operator MinMaxGradient(Gradient gradient)
			{
				return new MinMaxGradient(gradient);
			}
		}

		// The modules are views on the system's settings: changing a copy changes the system, as in Unity.
		public struct MainModule
		{
			readonly ParticleSystem m_PS;
			internal MainModule(ParticleSystem ps) { m_PS = ps; }

			public float duration { get { return m_PS.m_Duration; } set { m_PS.m_Duration = value; } }
			public bool loop { get { return m_PS.m_Loop; } set { m_PS.m_Loop = value; } }
			public bool playOnAwake { get { return m_PS.m_PlayOnAwake; } set { m_PS.m_PlayOnAwake = value; } }
			public MinMaxCurve startLifetime { get { return m_PS.m_StartLifetime; } set { m_PS.m_StartLifetime = value; } }
			public MinMaxCurve startSpeed { get { return m_PS.m_StartSpeed; } set { m_PS.m_StartSpeed = value; } }
			public MinMaxCurve startSize { get { return m_PS.m_StartSize; } set { m_PS.m_StartSize = value; } }
			public MinMaxCurve startRotation { get { return m_PS.m_StartRotation; } set { m_PS.m_StartRotation = value; } }
			public MinMaxGradient startColor { get { return m_PS.m_StartColor; } set { m_PS.m_StartColor = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return m_PS.m_SimulationSpace; } set { m_PS.m_SimulationSpace = value; } }
			public float simulationSpeed { get { return m_PS.m_SimulationSpeed; } set { m_PS.m_SimulationSpeed = value; } }
			public ParticleSystemStopAction stopAction { get { return m_PS.m_StopAction; } set { m_PS.m_StopAction = value; } }
			public int maxParticles { get { return m_PS.m_MaxParticles; } set { m_PS.m_MaxParticles = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_PS;
			internal EmissionModule(ParticleSystem ps) { m_PS = ps; }

			public bool enabled { get { return m_PS.m_EmissionEnabled; } set { m_PS.m_EmissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return m_PS.m_RateOverTime; } set { m_PS.m_RateOverTime = value; } }
			public MinMaxCurve rateOverDistance { get { return m_PS.m_RateOverDistance; } set { m_PS.m_RateOverDistance = value; } }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_PS;
			internal ShapeModule(ParticleSystem ps) { m_PS = ps; }

			public bool enabled { get { return m_PS.m_ShapeEnabled; } set { m_PS.m_ShapeEnabled = value; } }
			public ParticleSystemShapeType shapeType { get { return m_PS.m_ShapeType; } set { m_PS.m_ShapeType = value; } }
			public float radius { get { return m_PS.m_Radius; } set { m_PS.m_Radius = value; } }
			public float radiusThickness { get { return m_PS.m_RadiusThickness; } set { m_PS.m_RadiusThickness = value; } }
			public float angle { get { return m_PS.m_Angle; } set { m_PS.m_Angle = value; } }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem m_PS;
			internal VelocityOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }

			public bool enabled { get { return m_PS.m_VelEnabled; } set { m_PS.m_VelEnabled = value; } }
			public MinMaxCurve x { get { return m_PS.m_VelX; } set { m_PS.m_VelX = value; } }
			public MinMaxCurve y { get { return m_PS.m_VelY; } set { m_PS.m_VelY = value; } }
			public MinMaxCurve z { get { return m_PS.m_VelZ; } set { m_PS.m_VelZ = value; } }
			public ParticleSystemSimulationSpace space { get { return m_PS.m_VelSpace; } set { m_PS.m_VelSpace = value; } }
			public MinMaxCurve speedModifier { get { return m_PS.m_VelSpeedModifier; } set { m_PS.m_VelSpeedModifier = value; } }
		}

		public struct RotationOverLifetimeModule
		{
			readonly ParticleSystem m_PS;
			internal RotationOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }

			public bool enabled { get { return m_PS.m_RotEnabled; } set { m_PS.m_RotEnabled = value; } }
			public MinMaxCurve z { get { return m_PS.m_RotZ; } set { m_PS.m_RotZ = value; } }
		}

		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem m_PS;
			internal ColorOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }

			public bool enabled { get { return m_PS.m_ColorEnabled; } set { m_PS.m_ColorEnabled = value; } }
			public MinMaxGradient color { get { return m_PS.m_Color; } set { m_PS.m_Color = value; } }
		}

		public struct SizeOverLifetimeModule
		{
			readonly ParticleSystem m_PS;
			internal SizeOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }

			public bool enabled { get { return m_PS.m_SizeEnabled; } set { m_PS.m_SizeEnabled = value; } }
			public MinMaxCurve size { get { return m_PS.m_Size; } set { m_PS.m_Size = value; } }
		}

		public struct TrailModule
		{
			readonly ParticleSystem m_PS;
			internal TrailModule(ParticleSystem ps) { m_PS = ps; }

			public bool enabled { get { return m_PS.m_TrailsEnabled; } set { m_PS.m_TrailsEnabled = value; } }
			public MinMaxGradient colorOverLifetime { get { return m_PS.m_TrailColor; } set { m_PS.m_TrailColor = value; } }
		}

		// Settings, with Unity's defaults for a new system.
		float m_Duration = 5f;
		bool m_Loop = true;
		bool m_PlayOnAwake = true;
		MinMaxCurve m_StartLifetime = 5f;
		MinMaxCurve m_StartSpeed = 5f;
		MinMaxCurve m_StartSize = 1f;
		MinMaxCurve m_StartRotation = 0f;
		MinMaxGradient m_StartColor = new Color(1, 1, 1, 1);
		ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
		float m_SimulationSpeed = 1f;
		ParticleSystemStopAction m_StopAction = ParticleSystemStopAction.None;
		int m_MaxParticles = 1000;
		bool m_EmissionEnabled = true;
		MinMaxCurve m_RateOverTime = 10f;
		MinMaxCurve m_RateOverDistance = 0f;
		bool m_ShapeEnabled = true;
		ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
		float m_Radius = 1f;
		float m_RadiusThickness = 1f;
		float m_Angle = 25f;
		bool m_VelEnabled;
		MinMaxCurve m_VelX = 0f, m_VelY = 0f, m_VelZ = 0f;
		ParticleSystemSimulationSpace m_VelSpace = ParticleSystemSimulationSpace.Local;
		MinMaxCurve m_VelSpeedModifier = 1f;
		bool m_RotEnabled;
		MinMaxCurve m_RotZ = 0f;
		bool m_ColorEnabled;
		MinMaxGradient m_Color = new Color(1, 1, 1, 1);
		bool m_SizeEnabled;
		MinMaxCurve m_Size = 1f;
		bool m_TrailsEnabled;
		MinMaxGradient m_TrailColor = new Color(1, 1, 1, 1);

		// Play state: playing since m_PlayStart (game time), paused holding m_PausedTime.
		bool m_Playing;
		bool m_Paused;
		float m_PlayStart;
		float m_PausedTime;
		int m_Emitted;

		/// <summary>
		/// Most modules here expose only some of the settings Unity's module of the same name has
		/// (the main, emission and shape modules among them).
		/// </summary>
		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }
		public RotationOverLifetimeModule rotationOverLifetime { get { return new RotationOverLifetimeModule(this); } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
		public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }
		public TrailModule trails { get { return new TrailModule(this); } }

		// Seconds into the current cycle.
		public float time
		{
			get
			{
				if (m_Paused)
				{
					return m_PausedTime;
				}
				if (!m_Playing)
				{
					return 0f;
				}
				// Elapsed time is worked out from Time.time on each read rather than stepped by a
				// simulation, so changing simulationSpeed while playing rescales all the time
				// already passed, where Unity only changes the rate from then on; for example,
				// started at 2 s, read at 9 s, speed 1, looping with duration 5, this gives 7 % 5
				// = 2.
				float t = (Time.time - m_PlayStart) * m_SimulationSpeed;
				if (m_Loop && m_Duration > 0)
				{
					return t % m_Duration;
				}
				return Math.Min(t, m_Duration);
			}
		}

		// A system that does not loop ends when its duration and the longest particle life have passed.
		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused)
				{
					return false;
				}
				if (m_Loop)
				{
					return true;
				}
				// With no particles simulated, a non-looping system counts as playing for its
				// duration plus the largest start lifetime even when nothing was emitted, whereas
				// Unity stops once the duration is over and no particle is still alive.
				return (Time.time - m_PlayStart) * m_SimulationSpeed < m_Duration + m_StartLifetime.constantMax;
			}
		}

		public bool isPaused { get { return m_Paused; } }
		public bool isStopped { get { return !m_Paused && !isPlaying; } }
		public bool isEmitting { get { return isPlaying && m_EmissionEnabled; } }
		/// <summary>
		/// Only Emit adds to this count and particles never die, so emission over time adds none;
		/// in Unity the count is the particles alive, which rate-based emission fills and lifetimes
		/// empty.
		/// </summary>
		public int particleCount { get { return Math.Min(m_Emitted, m_MaxParticles); } }

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			if (m_Paused)
			{
				m_PlayStart = Time.time - m_PausedTime / Math.Max(m_SimulationSpeed, 1e-6f);
				m_Paused = false;
			}
			else if (!isPlaying)
			{
				m_PlayStart = Time.time;
			}
			m_Playing = true;
			if (withChildren)
			{
				ForChildren(ps => ps.Play(false));
			}
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			if (!m_Paused)
			{
				m_PausedTime = time;
				m_Paused = true;
				m_Playing = true;
			}
			if (withChildren)
			{
				ForChildren(ps => ps.Pause(false));
			}
		}

		public void Stop()
		{
			Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		public void Stop(bool withChildren)
		{
			Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
		}

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			m_Playing = false;
			m_Paused = false;
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
			{
				m_Emitted = 0;
			}
			if (withChildren)
			{
				ForChildren(ps => ps.Stop(false, stopBehavior));
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			m_Emitted = 0;
			if (withChildren)
			{
				ForChildren(ps => ps.Clear(false));
			}
		}

		public void Emit(int count)
		{
			// Only a counter goes up, whether or not the system is playing; unlike Unity's Emit,
			// no particles with positions, speeds or colours are made.
			m_Emitted += Math.Max(0, count);
		}

		void ForChildren(Action<ParticleSystem> action)
		{
			foreach (var ps in GetComponentsInChildren<ParticleSystem>())
			{
				if (!ReferenceEquals(ps, this))
				{
					action(ps);
				}
			}
		}
	}

	public partial class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
		public ParticleSystemSortMode sortMode { get; set; } = ParticleSystemSortMode.None;

		internal override string DefaultShaderName { get { return "Particles/Standard Unlit"; } }
	}
}
