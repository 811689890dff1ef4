// Stands in for the maker's SolvaVo.Collections Singleton<T> (a MonoBehaviour base).
using UnityEngine;

namespace SolvaVo.Collections
{
	/// <summary>
	/// The live instance of T, the one in the scene, or a new GameObject with a T (its Awake runs).
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T instance_;

		public static T Instance
		{
			get
			{
				if (instance_ == null)
				{
					instance_ = Object.FindObjectOfType<T>();
					if (instance_ == null)
					{
						instance_ = new GameObject(typeof(T).Name).AddComponent<T>();
					}
				}
				return instance_;
			}
		}
	}
}
