/*
 * Holds the cube's game type and its terrain position and rotation as public fields, with no
 * behaviour of its own.
 */
using UnityEngine;

namespace CubeTubeHalf
{
//*******************************************************************************************
// The half-tube cube, as far as its GameCamera reads it.
//*******************************************************************************************
public class GameCube : MonoBehaviour
{
	public enum GameType
	{
		TYPE_SWIPE,
		TYPE_MOVE_ALWAYS,
		TYPE_MOVE_ALWAYS_CAMERA_STATIC,
		TYPE_STOP_MOVE,
		TYPE_STOP_MOVE_GRAVITY,
	}

	/// <summary>
	/// Starts as TYPE_SWIPE unless the inspector picks another of the five types.
	/// </summary>
	public GameType gameType_ = GameType.TYPE_SWIPE;

	[HideInInspector]
	public Vector3 terrainPosition_ = Vector3.zero;
	[HideInInspector]
	public Quaternion currentTerrainRotation_ = Quaternion.identity;
}
}
