using UnityEngine;


//*******************************************************************************************
// Control the behaviour of the camera.
//*******************************************************************************************
namespace CubeTube
{
	public class GameCamera : MonoBehaviour
	{
		public GameCube	target_;							// Target cube to chase.
		public GameTerrain gameTerrain_;					// The terrain to know it's position.
		public float 	cameraDistance_ = 10f;				// The camera distance from the target cube.
		public float 	cameraAngleX_;						// The camera angle compared to the cube.
		public float 	cameraPositionX_;					// The camera position X compared to the cube.
		public Vector3 	menuCameraPosition_;				// The camera position in the main menu.
		public Vector3	menuCameraRotationAngles_;			// The camera rotation angle in the main menu.
		public Transform backgroundAmbient_;				// Background island.
		public Transform backgroundAmbientMenuPosition_;	// Background island position when we are in game menu.
		public Transform backgroundAmbientGamePosition_;	// Background island position when we are in game.

		//*******************************************************************************************
		/// <summary>
		/// Start function.
		/// int the beginning.
		/// </summary>
		void Start () 
		{
		}
		
		//*******************************************************************************************
		private void OnEnable()
		{
		}

		//*******************************************************************************************
		/// <summary>
		/// RestartCamera function.
		/// Place the background island in its in-game position.
		/// </summary>
		public void RestartCamera()
		{
			if (backgroundAmbient_ != null && backgroundAmbientGamePosition_ != null)
			{
				backgroundAmbient_.transform.position = backgroundAmbientGamePosition_.transform.position;
				backgroundAmbient_.transform.rotation = backgroundAmbientGamePosition_.transform.rotation;
				backgroundAmbient_.transform.localScale = backgroundAmbientGamePosition_.transform.localScale;
			}
		}

		//*******************************************************************************************
		/// <summary>
		/// RestartMenuCamera function.
		/// Restart main menu camera position and angles.
		/// </summary>
		public void RestartMenuCamera()
		{
			transform.position = menuCameraPosition_;
			transform.eulerAngles = menuCameraRotationAngles_;
			if (backgroundAmbient_ != null && backgroundAmbientMenuPosition_ != null)
			{
				backgroundAmbient_.transform.position = backgroundAmbientMenuPosition_.transform.position;
				backgroundAmbient_.transform.rotation = backgroundAmbientMenuPosition_.transform.rotation;
				backgroundAmbient_.transform.localScale = backgroundAmbientMenuPosition_.transform.localScale;
			}
		}

		//*******************************************************************************************
		/// <summary>
		/// UpdateCamera function.
		/// Very frame updates the camera position based in the target position.
		/// </summary>
		/// <param name="_time">Time seconds.</param>
		public void UpdateCamera(float _time)
		{
			Quaternion qTemp = target_.transform.rotation;
			Vector3 forwardTemp = qTemp * Vector3.forward;
			Vector3 upTemp = qTemp * Vector3.up;
			Vector3 terrainPosition = target_.terrainPosition_;
			// Target point sits cameraDistance_ behind the cube along its forward, measured from
			// the terrain position rather than the cube.
			Vector3 wantPosition = terrainPosition - forwardTemp * cameraDistance_;

			// A static camera only follows the cube direction.
			if (target_.gameType_ == GameCube.GameType.TYPE_MOVE_ALWAYS_CAMERA_STATIC)
			{
				transform.forward = forwardTemp;
				return;
			}

			wantPosition += cameraPositionX_ * upTemp;

			Vector3 positionFixed = target_.transform.position;
			Vector3 currentRelativePosition = transform.position - positionFixed;
			Vector3 wantRelativePosition = wantPosition - positionFixed;
			// Slerping the offset around the cube moves the camera 70 percent of the way each
			// call, so the rate depends on call frequency, not _time.
			wantRelativePosition = Vector3.Slerp(currentRelativePosition, wantRelativePosition, 0.7f);
			transform.position = positionFixed + wantRelativePosition;

			// cameraAngleX_ tilts the camera in degrees around the cube right axis.
			Quaternion wantQuaternion = qTemp * Quaternion.Euler(cameraAngleX_, 0, 0);
			wantQuaternion = Quaternion.Slerp(transform.rotation, wantQuaternion, 0.7f);
			transform.rotation =  wantQuaternion;
		}

		//*******************************************************************************************
		/// <summary>
		/// UpdateCameraMenuStart function.
		/// Update camera position at the beginning, depending of animation position _percent.
		/// </summary>
		/// <param name="_percent">Animation position percent.</param>
		public void UpdateCameraMenuStart (float _percent)
		{
			Quaternion qTemp = target_.transform.rotation;
			Vector3 forwardTemp = qTemp * Vector3.forward;
			Vector3 upTemp = qTemp * Vector3.up;
			Vector3 terrainPosition = target_.terrainPosition_;
			Vector3 wantPosition = terrainPosition - forwardTemp * cameraDistance_;
			wantPosition += cameraPositionX_ * upTemp;

			// Start point is expressed in the cube frame: the menu position z relative to the skin
			// start along forward and the menu y along up.
			Vector3 wantPositionIni = terrainPosition + forwardTemp * (menuCameraPosition_.z - MainMenu.startSkinPosition_.z) + upTemp * menuCameraPosition_.y;

			Quaternion wantRotationIni = qTemp * Quaternion.Euler(menuCameraRotationAngles_);
			Quaternion wantRotation = qTemp * Quaternion.Euler(cameraAngleX_, 0, 0);

			// _percent 0 gives the menu pose and 1 the play pose; it is used unclamped by Lerp and
			// Slerp.
			transform.position = Vector3.Lerp(wantPositionIni, wantPosition, _percent);
			transform.rotation = Quaternion.Slerp(wantRotationIni, wantRotation, _percent);

			if (backgroundAmbient_ != null && backgroundAmbientGamePosition_ != null && backgroundAmbientMenuPosition_ != null)
			{
				// Local values are blended here while RestartCamera copies world values, so the
				// island parents should match for both to agree.
				backgroundAmbient_.transform.localPosition = Vector3.Lerp(backgroundAmbientMenuPosition_.transform.localPosition, backgroundAmbientGamePosition_.transform.localPosition, _percent);
				backgroundAmbient_.transform.localRotation = Quaternion.Slerp(backgroundAmbientMenuPosition_.transform.localRotation, backgroundAmbientGamePosition_.transform.localRotation, _percent);
				backgroundAmbient_.transform.localScale = Vector3.Lerp(backgroundAmbientMenuPosition_.transform.localScale, backgroundAmbientGamePosition_.transform.localScale, _percent);
			}
		}
	}
}
