// Stand-in for the Unity engine: Animator, particles, camera, canvas group, meshes, materials and audio.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public bool loop { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public class AnimationClip : Object
	{
		public bool isLooping { get; internal set; }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	/// <summary>
	/// Keeps the current state's hash and advances its normalized time by one per second of speed-scaled
	/// frames; parameters are only stored. No curves, no transitions.
	/// </summary>
	public class Animator : Behaviour
	{
		Dictionary<int, float> floats_ = new Dictionary<int, float>();
		Dictionary<int, bool> bools_ = new Dictionary<int, bool>();
		int stateHash_;
		float normalizedTime_;

		public float speed { get; set; } = 1f;
		public int layerCount { get { return 1; } }

		/// <summary>
		/// A stable 32-bit FNV-1a hash of the name.
		/// </summary>
		public static int StringToHash(string _name)
		{
			uint hash = 2166136261;
			foreach (char character in _name)
			{
				hash = (hash ^ character) * 16777619;
			}
			return (int)hash;
		}

		public float GetFloat(int _id)
		{
			float value;
			return floats_.TryGetValue(_id, out value) ? value : 0f;
		}

		public void SetBool(int _id, bool _value)
		{
			bools_[_id] = _value;
		}

		public void SetTrigger(int _id)
		{
		}

		public void Play(int _stateNameHash)
		{
			stateHash_ = _stateNameHash;
			normalizedTime_ = 0f;
		}

		public void CrossFade(int _stateNameHash, float _normalizedTransitionDuration)
		{
			Play(_stateNameHash);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int _layerIndex)
		{
			return new AnimatorStateInfo { shortNameHash = stateHash_, normalizedTime = normalizedTime_ };
		}

		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int _layerIndex)
		{
			return new AnimatorClipInfo[0];
		}

		void Update()
		{
			normalizedTime_ += Time.deltaTime * speed;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class Camera : Behaviour
	{
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public class Material : Object
	{
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public int[] triangles { get; set; }
		public Vector2[] uv { get; set; }
		public Vector3[] normals { get; set; }
		public Color[] colors { get; set; }

		public void RecalculateBounds()
		{
		}
	}

	public class MeshFilter : Component
	{
		Mesh mesh_;

		public Mesh mesh
		{
			get { return mesh_ ?? (mesh_ = new Mesh()); }
			set { mesh_ = value; }
		}
	}

	public class MeshRenderer : Component
	{
		public Material material { get; set; }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class Button : Behaviour
	{
		public bool interactable { get; set; } = true;
	}
}

namespace UnityEngine.Analytics
{
	/// <summary>
	/// The namespace that SummaryMenu names; nothing in it is called.
	/// </summary>
	internal static class AnalyticsNamespace
	{
	}
}
