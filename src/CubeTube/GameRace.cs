using UnityEngine;

namespace CubeTube
{
	/// <summary>
	/// The race object, beside its PageSwipeController: the cube and the tube it runs in.
	/// </summary>
	public class GameRace : MonoBehaviour
	{
		public GameCube gameCube_;
		public GameTerrain gameTerrain_;
	}
}
