// Stand-in for the HOTween tween library: a small working tween engine that moves a named public
// field or property (float, Vector3, Color or Quaternion) of a target over the engine's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	/// <summary>
	/// This stub has only these five ease types, where HOTween offers many more, elastic and bounce
	/// among them.
	/// </summary>
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseOutExpo, EaseInOutExpo }

	public enum LoopType { Restart, Yoyo, Incremental }

	public class TweenParms
	{
		internal readonly List<object[]> props = new List<object[]>();
		internal int loops = 1;
		internal LoopType loopType;
		internal EaseType? ease;
		internal Action onComplete;

		public TweenParms Prop(string name, object value) { return Prop(name, value, false); }
		public TweenParms Prop(string name, object value, bool relative) { props.Add(new object[] { name, value, relative }); return this; }
		public TweenParms Loops(int count, LoopType type = LoopType.Restart) { loops = count; loopType = type; return this; }
		public TweenParms Ease(EaseType type) { ease = type; return this; }
		public TweenParms OnComplete(Action action) { onComplete = action; return this; }
	}

	public class SequenceParms
	{
		internal int loops = 1, intId = -1;

		public SequenceParms Loops(int count) { loops = count; return this; }
		public SequenceParms IntId(int id) { intId = id; return this; }
	}

	/// <summary>
	/// What tweens and sequences share: loops (-1 endless), id, pause, kill and the wait for the end.
	/// </summary>
	public abstract class TweenComponent
	{
		internal object target;
		internal int loops = 1, loop, intId = -1;
		internal bool paused, finished;

		/// <summary>
		/// Moves on by dt; gives the time left over once it has ended, else -1.
		/// </summary>
		internal abstract float Advance(float dt);

		internal virtual bool Dead { get { var o = target as UnityEngine.Object; return (object)o != null && o == null; } }

		public void Kill()
		{
			finished = true;
			HOTween.tweens.Remove(this);
		}

		public IEnumerator WaitForCompletion()
		{
			while (!finished) yield return null;
		}
	}

	public class Tweener : TweenComponent
	{
		readonly List<TweenProp> props = new List<TweenProp>();
		readonly float duration;
		readonly LoopType loopType;
		readonly EaseType ease;
		readonly Action onComplete;
		float time;
		internal float shakePeriod;
		internal bool started;

		internal Tweener(object target, float duration, TweenParms p)
		{
			this.target = target;
			this.duration = duration;
			loops = p.loops;
			loopType = p.loopType;
			ease = p.ease ?? HOTween.defEaseType;
			onComplete = p.onComplete;
			foreach (object[] q in p.props) props.Add(new TweenProp(target, (string)q[0], q[1], (bool)q[2]));
		}

		internal void StartFrom()
		{
			started = true;
			foreach (TweenProp p in props) p.BeginFrom();
		}

		internal void Rewind()
		{
			time = 0;
			loop = 0;
			finished = false;
			foreach (TweenProp p in props) p.Rewind();
		}

		internal override float Advance(float dt)
		{
			if (!started)
			{
				started = true;
				foreach (TweenProp p in props) p.Begin();
			}
			time += dt;
			while (duration > 0 && time >= duration && (loops < 0 || loop < loops - 1))
			{
				time -= duration;
				loop++;
				if (loopType == LoopType.Incremental) foreach (TweenProp p in props) p.Shift();
			}
			float left = -1;
			if (time >= duration)
			{
				left = time - duration;
				time = duration;
			}
			float u = duration > 0 ? time / duration : 1;
			float k;
			if (shakePeriod > 0) k = (1 - u) * MathF.Sin(2 * MathF.PI * time / shakePeriod);
			else k = HOTween.Ease(ease, loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - u : u);
			foreach (TweenProp p in props) p.Apply(k);
			if (left >= 0)
			{
				finished = true;
				if (onComplete != null) onComplete();
			}
			return left;
		}
	}

	/// <summary>
	/// Tweens and intervals run one after another; the appended tweens leave the main list.
	/// </summary>
	public class Sequence : TweenComponent
	{
		readonly List<Tweener> items = new List<Tweener>();
		int index;

		public Sequence(SequenceParms p)
		{
			loops = p.loops;
			intId = p.intId;
		}

		public void Append(Tweener t)
		{
			HOTween.tweens.Remove(t);
			items.Add(t);
		}

		public void AppendInterval(float duration) { items.Add(new Tweener(null, duration, new TweenParms())); }

		public void Play()
		{
			paused = false;
			if (!HOTween.tweens.Contains(this)) HOTween.Add(this);
		}

		internal override bool Dead { get { return items.Exists(t => t.Dead); } }

		internal override float Advance(float dt)
		{
			while (true)
			{
				if (index == items.Count)
				{
					if (loops >= 0 && ++loop >= loops)
					{
						finished = true;
						return dt;
					}
					index = 0;
					foreach (Tweener t in items) t.Rewind();
				}
				dt = items[index].Advance(dt);
				if (dt < 0) return -1;
				index++;
			}
		}
	}

	/// <summary>
	/// One named field or property of the target, with the values it goes from and to.
	/// </summary>
	class TweenProp
	{
		readonly Func<object> get;
		readonly Action<object> set;
		readonly object value;
		readonly bool relative;
		object from0, to0, from, to;

		internal TweenProp(object target, string name, object value, bool relative)
		{
			Type type;
			var pi = target.GetType().GetProperty(name);
			if (pi != null)
			{
				get = () => pi.GetValue(target);
				set = v => pi.SetValue(target, v);
				type = pi.PropertyType;
			}
			else
			{
				var fi = target.GetType().GetField(name);
				get = () => fi.GetValue(target);
				set = v => fi.SetValue(target, v);
				type = fi.FieldType;
			}
			this.value = type == typeof(float) ? Convert.ToSingle(value) : value;
			this.relative = relative;
		}

		internal void Begin()
		{
			from0 = get();
			to0 = relative ? Add(from0, value) : value;
			Rewind();
		}

		internal void BeginFrom()
		{
			to0 = get();
			from0 = value;
			Rewind();
			set(from0);
		}

		internal void Rewind()
		{
			from = from0;
			to = to0;
		}

		/// <summary>
		/// The next incremental loop starts where this one ended and adds the same change.
		/// </summary>
		internal void Shift()
		{
			object next = from is Quaternion ? (Quaternion)to * (Quaternion.Inverse((Quaternion)from) * (Quaternion)to) : Mix(from, to, 2);
			from = to;
			to = next;
		}

		internal void Apply(float k) { set(Mix(from, to, k)); }

		static object Add(object a, object d)
		{
			if (a is float) return (float)a + (float)d;
			if (a is Vector3) return (Vector3)a + (Vector3)d;
			if (a is Color) return (Color)a + (Color)d;
			return (Quaternion)a * (Quaternion)d;
		}

		/// <summary>
		/// a at 0, b at 1, and on along the same line outside that range.
		/// </summary>
		static object Mix(object a, object b, float k)
		{
			if (a is float) return (float)a + ((float)b - (float)a) * k;
			if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * k;
			if (a is Color) return (Color)a + ((Color)b - (Color)a) * k;
			Quaternion p = (Quaternion)a, q = (Quaternion)b;
			var r = new Quaternion(p.x + (q.x - p.x) * k, p.y + (q.y - p.y) * k, p.z + (q.z - p.z) * k, p.w + (q.w - p.w) * k);
			float n = MathF.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
			return new Quaternion(r.x / n, r.y / n, r.z / n, r.w / n);
		}
	}

	public static class HOTween
	{
		/// <summary>
		/// Left unset this is Linear, the first member, whereas HOTween's default ease is
		/// EaseOutExpo, so tweens given no ease here move at an even pace.
		/// </summary>
		public static EaseType defEaseType;

		internal static readonly List<TweenComponent> tweens = new List<TweenComponent>();
		static GameObject updater;

		public static Tweener To(object target, float duration, string propName, object endValue)
		{
			return To(target, duration, new TweenParms().Prop(propName, endValue));
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			var t = new Tweener(target, duration, parms);
			Add(t);
			return t;
		}

		/// <summary>
		/// Sets the given value at once and tweens back to the current one.
		/// </summary>
		public static Tweener From(object target, float duration, string propName, object fromValue)
		{
			return From(target, duration, new TweenParms().Prop(propName, fromValue));
		}

		public static Tweener From(object target, float duration, TweenParms parms)
		{
			Tweener t = To(target, duration, parms);
			t.StartFrom();
			return t;
		}

		/// <summary>
		/// Swings between the current value and the given one, every period seconds, dying away to
		/// end where it started.
		/// </summary>
		public static Tweener Shake(object target, float duration, string propName, object value, float amplitude, float period)
		{
			// The amplitude argument is ignored in this stub, unlike HOTween, where it sets the
			// size of the shake; here the swing reaches the given value and fades linearly over
			// the duration.
			Tweener t = To(target, duration, propName, value);
			t.shakePeriod = period;
			return t;
		}

		public static void Kill(object target)
		{
			foreach (TweenComponent t in tweens.ToArray()) if (t.target == target) t.Kill();
		}

		public static void Kill(int intId)
		{
			foreach (TweenComponent t in tweens.ToArray()) if (t.intId == intId) t.Kill();
		}

		public static void Pause(object target)
		{
			foreach (TweenComponent t in tweens) if (t.target == target) t.paused = true;
		}

		/// <summary>
		/// A new updater (the first one, or after the engine destroyed everything) starts with no tweens.
		/// </summary>
		internal static void Add(TweenComponent t)
		{
			if (updater == null)
			{
				foreach (TweenComponent old in tweens) old.finished = true;
				tweens.Clear();
				updater = new GameObject("HOTween");
				updater.AddComponent<HOTweenUpdater>();
				UnityEngine.Object.DontDestroyOnLoad(updater);
			}
			tweens.Add(t);
		}

		internal static void Update(float dt)
		{
			foreach (TweenComponent t in tweens.ToArray())
			{
				if (t.finished || t.paused) continue;
				if (t.Dead || t.Advance(dt) >= 0) t.Kill();
			}
		}

		internal static float Ease(EaseType type, float t)
		{
			switch (type)
			{
				case EaseType.EaseInSine: return 1 - MathF.Cos(t * MathF.PI / 2);
				case EaseType.EaseOutSine: return MathF.Sin(t * MathF.PI / 2);
				case EaseType.EaseOutExpo: return t >= 1 ? 1 : 1 - MathF.Pow(2, -10 * t);
				case EaseType.EaseInOutExpo:
					if (t <= 0 || t >= 1) return t;
					return t < 0.5f ? MathF.Pow(2, 20 * t - 10) / 2 : (2 - MathF.Pow(2, 10 - 20 * t)) / 2;
				default: return t;
			}
		}
	}

	class HOTweenUpdater : MonoBehaviour
	{
		void Update() { HOTween.Update(Time.deltaTime); }
	}
}
