using UnityEngine;

//*******************************************************************************************
// Keeps its object where its UI target is.
//*******************************************************************************************
public class PosInUiSpace : MonoBehaviour
{
	public Transform target_;								// The UI element to follow.

	public void Refresh()
	{
		transform.position = target_.position;
	}
}
