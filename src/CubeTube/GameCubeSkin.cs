using UnityEngine;

namespace CubeTube
{
	/// <summary>
	/// On each skin prefab: where collect effects attach and the skin's own particles.
	/// </summary>
	public class GameCubeSkin : MonoBehaviour
	{
		public Transform quadPosition_;
		public ParticleSystem particleSystem_;
	}
}
