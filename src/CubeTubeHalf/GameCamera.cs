/*
 * Moves the camera toward a goal placed cameraDistance_ behind the cube's terrain position and
 * cameraPositionX_ along the local up, on each UpdateCamera call. Position and rotation are each
 * eased 70% of the way from the current pose per call, rather than set directly. The static and
 * stop-move game types build the frame from the terrain rotation rolled 170 degrees about its
 * forward axis; every other type uses the cube's own rotation. RestartCamera puts the camera at
 * the origin with no rotation.
 */
using UnityEngine;
using CubeTube;

namespace CubeTubeHalf
{
public class GameCamera : MonoBehaviour
{
	public GameCube target_ = null;
	public float cameraAngleX_ = 0f;
	public float cameraDistance_ = 10f;
	public float cameraPositionX_ = 0f;
	public GameTerrain gameTerrain_ = null;

	void Start ()
	{
	}

	public void RestartCamera()
	{
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
	}

	public void UpdateCamera(float _time)
	{
		switch(target_.gameType_)
		{
			case GameCube.GameType.TYPE_MOVE_ALWAYS_CAMERA_STATIC:
			case GameCube.GameType.TYPE_STOP_MOVE:
			case GameCube.GameType.TYPE_STOP_MOVE_GRAVITY:
				// Rolls the terrain frame 170 degrees around its own forward axis, so the camera's
				// up is turned almost upside down relative to the terrain.
				Quaternion rot = Quaternion.AngleAxis(170f, (target_.currentTerrainRotation_ * Vector3.forward));
				Quaternion quatTerrain = rot * target_.currentTerrainRotation_;

				Vector3 dirInter = quatTerrain * Vector3.forward;
				Vector3 dirIntenUp = quatTerrain * Vector3.up;

				Vector3 destInter = target_.terrainPosition_;
				Vector3 posInter = destInter - (dirInter * cameraDistance_);

				posInter += cameraPositionX_ * dirIntenUp;


				Vector3 targetPosition = target_.transform.position;
				Vector3 cameraDirection1 = transform.position - targetPosition;
				Vector3 cameraDirection2 = posInter - targetPosition;

				// Slerping the offset from the target, not the position itself, keeps the camera's
				// distance to the cube changing smoothly while it swings around it.
				cameraDirection2 = Vector3.Slerp(cameraDirection1, cameraDirection2, 0.7f);

				transform.position = targetPosition + cameraDirection2;

				// cameraAngleX_ adds a pitch around the frame's local x axis before the same 70%
				// blend.
				Quaternion rot2 = quatTerrain * Quaternion.Euler(cameraAngleX_, 0, 0);
				rot2 = Quaternion.Slerp (transform.rotation, rot2, 0.7f);
				transform.rotation = rot2;
				break;

			default:
				Quaternion rotation =  target_.transform.rotation;
				Vector3 direction = rotation * Vector3.forward;
				Vector3 directionUp = rotation * Vector3.up;

				Vector3 destination = target_.terrainPosition_;
				// The goal uses the cube's own forward and up, so this view follows the cube's
				// rotation rather than the terrain's.
				Vector3 position = destination - (direction * cameraDistance_);

				position += cameraPositionX_ * directionUp;


				Vector3 targetPosition2 = target_.transform.position;
				Vector3 cameraDirection3 = transform.position - targetPosition2;
				Vector3 cameraDirection4 = position - targetPosition2;

				cameraDirection4 = Vector3.Slerp(cameraDirection3, cameraDirection4, 0.7f);

				transform.position = targetPosition2 + cameraDirection4;

				Quaternion rot3 = rotation * Quaternion.Euler(cameraAngleX_, 0, 0);
				rot3 = Quaternion.Slerp (transform.rotation, rot3, 0.7f);
				transform.rotation = rot3;

				break;
		}

	}
}
}
