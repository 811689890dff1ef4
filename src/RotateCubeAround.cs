using UnityEngine;

//*******************************************************************************************
// Spins its object about its local up axis while enabled.
//*******************************************************************************************
public class RotateCubeAround : MonoBehaviour
{
	public float speed_ = 90f;								// Degrees per second.

	void Update()
	{
		transform.localRotation = transform.localRotation * Quaternion.AngleAxis(speed_ * MassUtils.GetFrameTime(Time.deltaTime), Vector3.up);
	}
}
