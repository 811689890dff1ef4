using UnityEngine;
using System;


//*******************************************************************************************
// Moves a value from one number to another in a given time and reports it every frame.
//*******************************************************************************************
public class MoverTimer : MonoBehaviour
{
	private bool moving_;							// If a move is running.
	private float time_;							// Time of the move.
	private float timer_;							// Time passed since the move started.
	private float from_;							// Value at the start.
	private float to_;								// Value at the end.
	private Action eventSuccess_;					// Called when the move ends.
	private Action<float> eventProgress_;			// Called with the value every frame.

	//*******************************************************************************************
	/// <summary>
	/// The object's MoverTimer, added if it has none.
	/// </summary>
	public static MoverTimer GetMover(GameObject _gameObject)
	{
		MoverTimer moverTimer = _gameObject.GetComponent<MoverTimer>();
		if (moverTimer == null)
		{
			moverTimer = _gameObject.AddComponent<MoverTimer>();
		}
		return moverTimer;
	}

	//*******************************************************************************************
	/// <summary>
	/// Starts a move that replaces any running one. Both callbacks may be null.
	/// </summary>
	public void MoveTo(float _time, float _from, float _to, Action _success, Action<float> _progress)
	{
		moving_ = true;
		time_ = _time;
		timer_ = 0.0f;
		from_ = _from;
		to_ = _to;
		eventSuccess_ = _success;
		eventProgress_ = _progress;
	}

	//*******************************************************************************************
	void Update()
	{
		if (!moving_)
		{
			return;
		}

		timer_ += MassUtils.GetFrameTime(Time.deltaTime);

		if (timer_ < time_)
		{
			if (eventProgress_ != null)
			{
				eventProgress_(Mathf.Lerp(from_, to_, timer_ / time_));
			}
			return;
		}

		// The move is cleared before the callbacks, so success may start a new one.
		moving_ = false;
		Action success = eventSuccess_;

		if (eventProgress_ != null)
		{
			eventProgress_(to_);
		}

		if (success != null)
		{
			success();
		}
	}
}
