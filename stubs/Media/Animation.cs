// Stand-in for Unity's legacy Animation, Animator and ParticleSystem (UnityEngine): no poses or particles, playing state and parameters kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		/// <summary>Seconds; Unity derives it from the keyframes, here the host sets it.</summary>
		public float length { get; set; }
	}

	public sealed class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public float length { get { return clip == null ? 0f : clip.length; } }
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		AnimationState cur, queued;
		float curStart, queuedStart;

		/// <summary>The clip of that name: only the default clip is known here.</summary>
		AnimationState Find(string name)
		{
			return clip != null && clip.name == name ? new AnimationState { clip = clip } : null;
		}

		void Advance()
		{
			if (queued != null && Time.time >= queuedStart) { cur = queued; curStart = queuedStart; queued = null; }
		}

		public bool isPlaying
		{
			get { Advance(); return cur != null && Time.time - curStart < cur.length; }
		}

		public bool Play()
		{
			return clip != null && Start(Find(clip.name));
		}

		public bool Play(string animation) { return Start(Find(animation)); }

		bool Start(AnimationState s)
		{
			if (s == null) return false;
			cur = s; curStart = Time.time; queued = null;
			return true;
		}

		/// <summary>Starts the named animation once the one playing now has finished.</summary>
		public AnimationState PlayQueued(string animation)
		{
			var s = Find(animation);
			if (s == null) return null;
			if (isPlaying) { queued = s; queuedStart = curStart + cur.length; }
			else Start(s);
			return s;
		}

		public void Stop() { cur = null; queued = null; }
		public void Rewind() { curStart = Time.time; }
		/// <summary>Applies the current pose: nothing to pose here.</summary>
		public void Sample() { }
	}

	public class Animator : Behaviour
	{
		Dictionary<string, bool> parameters = new Dictionary<string, bool>();
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && v; }
		/// <summary>Sets the trigger; with no state machine here it stays set.</summary>
		public void SetTrigger(string name) { parameters[name] = true; }
		/// <summary>Jumps to a state: there are no states to pose here.</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
	}

	public enum ParticleSystemSimulationSpace { World = 1 }

	public class ParticleSystem : Component
	{
		bool playing;
		bool emissionEnabled = true;
		MinMaxCurve emissionRate = new MinMaxCurve(10f);
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public int maxParticles { get; set; } = 1000;
		public float duration { get; set; } = 5f;
		public bool isPlaying { get { return playing; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			playing = true;
			if (withChildren) foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = true;
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			playing = false;
			if (withChildren) foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = false;
		}
		/// <summary>Fast-forwards the simulation: there are no particles to advance.</summary>
		public void Simulate(float t) { }
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
			public MinMaxCurve rate { get { return ps.emissionRate; } set { ps.emissionRate = value; } }
		}

		public struct MinMaxCurve
		{
			public float constantMax { get; set; }
			public MinMaxCurve(float constant) { constantMax = constant; }
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
		}
	}
}
