using UnityEngine;
using System;


//*******************************************************************************************
// Use it in an UI Element to detect swipe and generate results to subscribers.
//*******************************************************************************************
public class PageSwipeController : MonoBehaviour
{

	private const int SWIPE_SPEED_NUMBER_MAX = 5;  	// Numer of elements to calculate swipe average.

	public float swipeSpeedMin_ = 100f;             // Minimum speed to accept a swipe.
	public RectTransform rectTransform_;            // Rect of the element we want to use to detect swipe.
	public Camera camera_;                          // The camera used in the scene (depends on reners) to have the element detection screen position .

	private Vector3 previousTouchPosition_;			// Touch position in the previous frame.
	private Vector3 lastTouchPosition_;				// Touch position in the last frame.
	private bool swipeStarted_;						// Swipe is ready to start.
	private bool swipeEnded_;						// True if a swipe has been detected .
	private int swipeTouchId_;						// Identifcation of the finger used to do the swipe.

	private Vector3[] swipeSpeed_ = new Vector3[SWIPE_SPEED_NUMBER_MAX];					// Array to calculate the swipe speed values in the last frames.
	private int swipeSpeedNumber_;															// Number of elements in the array to calculate the sipe average.
	private Vector3 swipeSpeedAverage_;														// Swipe speed versor calculate in the last frames.
	/// <summary>
	/// Static, so ActivateController switches every enabled controller at once; each instance joins
	/// in OnEnable and leaves in OnDisable.
	/// </summary>
	private static Action<bool> eventActivateController_;									// Event to activate and inactivate the swipe contectrol.
	private bool activated_;																// If the swipe controller is activated.

	private Action<Vector2> eventsSwipe_; 													// Events to subscribe in the swipe listener.
	private Action<Vector2> eventsMove_; 													// Events to subscribe in the swipe listener.
	private Action<Vector2> eventsStartMove_; 												// Events to subscribe in the swipe listener.
	private Action<Vector2> eventsEndMove_;

	//*******************************************************************************************
	/// <summary>
	/// Start function.
	/// int the beginning.
	/// </summary>
	void Start()
    {
	}
 
	//*******************************************************************************************
	/// <summary>
	/// IsPositionInsideRectangle function.
	/// Check if the screen position, is inside our UI element.
	/// </summary>
	/// <param name="_screenPosition">Screen position to check it's inside the rect</param>
	/// <returns>True if _screenPosition is inside our UI element</returns>
	private bool IsPositionInsideRectangle(Vector3 _screenPosition)
	{
		// Without a rect or camera every touch counts as inside, so the whole screen becomes the
		// swipe area.
		if (rectTransform_ == null || camera_ == null)
		{
			return true;
		}

		return RectTransformUtility.RectangleContainsScreenPoint(rectTransform_, _screenPosition, camera_);
	}

	//*******************************************************************************************
	private void OnEnable()
	{
		swipeStarted_ = false;
		swipeEnded_ = false;
		activated_ = true;
		// Removing before adding keeps one subscription per instance even if OnEnable runs twice
		// without OnDisable.
		eventActivateController_ -= EventActivateController;
		eventActivateController_ += EventActivateController;
	}

	//*******************************************************************************************
	private void OnDisable()
	{
		eventActivateController_ -= EventActivateController;
		activated_ = false;
	}


	//*******************************************************************************************
	public static void ActivateController(bool _activate)
	{
		if (eventActivateController_ != null)
		{
			eventActivateController_(_activate);
		}
	}

	//*******************************************************************************************
	private void EventActivateController(bool _activate)
	{
		// Dropping any swipe in progress means a touch already down when control returns is
		// ignored until a new Began phase.
		activated_ = _activate;
		swipeStarted_ = false;
		swipeEnded_ = false;
	}

	//*******************************************************************************************
	/// <summary>
	/// Update function.
	/// Very frame calculates the swipe touch parameters.
	/// </summary>
	void Update()
	{
		if (!activated_)
		{
			return;
		}

		bool touchHandled = false;

		// Only one touch is handled per frame; each branch breaks after acting on the first
		// matching finger.
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch tempTouch = Input.GetTouch(i);

			// A new swipe starts only on a Began phase inside the rect; a finger already down when
			// the swipe ends cannot restart it.
			if (!swipeStarted_)
			{
				if (tempTouch.phase == TouchPhase.Began && IsPositionInsideRectangle(tempTouch.position))
				{
					previousTouchPosition_ = tempTouch.position;
					lastTouchPosition_ = tempTouch.position;
					swipeTouchId_ = tempTouch.fingerId;
					swipeStarted_ = true;
					swipeEnded_ = false;
					swipeSpeedNumber_ = 0;
					swipeSpeedAverage_ = Vector3.zero;
					// Old samples are cleared so the average of a new swipe never includes speeds
					// from the previous one.
					for (int j = 0; j < SWIPE_SPEED_NUMBER_MAX; j++)
					{
						swipeSpeed_[j] = Vector3.zero;
					}
					EventStartMove(lastTouchPosition_);
					touchHandled = true;
				    break;
				}
			}
			else
			{
				// Check if the finger used to swipe is the same.
				if (tempTouch.fingerId == swipeTouchId_)
				{
					// If the finger is mouved or steady.
					if (tempTouch.phase == TouchPhase.Moved || tempTouch.phase == TouchPhase.Stationary)
					{
						// Calculate swipe movement in the last frame.
						lastTouchPosition_ = tempTouch.position;

						// Calculate de swipe speed in scene units per second.
						if(Time.deltaTime > 0f)
						{
							// Shift history right so index 0 is always the newest sample and the
							// oldest falls off after five.
							for (int j = SWIPE_SPEED_NUMBER_MAX - 1; j >= 1; j--)
							{
								// Move the elements one index level to way place a new one.
								swipeSpeed_[j] = swipeSpeed_[j - 1];
							}
							swipeSpeed_[0] = (lastTouchPosition_ - previousTouchPosition_) / Time.deltaTime;
							swipeSpeedNumber_ ++;
							// The count saturates at five, so the average covers at most the last
							// five moving frames, e.g. after two frames it divides by 2.
							if (swipeSpeedNumber_ > SWIPE_SPEED_NUMBER_MAX)
							{
								swipeSpeedNumber_ = SWIPE_SPEED_NUMBER_MAX;
							}

							// Calculate the array of calculates based in the last elements.
							swipeSpeedAverage_ = Vector3.zero;
							// Stationary frames add zero-speed samples, so holding still before
							// lifting drags the average toward zero and can cancel the swipe.
							for (int j = 0; j < swipeSpeedNumber_; j++)
							{
								swipeSpeedAverage_ += swipeSpeed_[j];
							}
							// Safe division: the count is at least 1 here because it was just
							// incremented.
							swipeSpeedAverage_ /= swipeSpeedNumber_;
						}

						// Event to notify movement.
						EventMove(lastTouchPosition_ - previousTouchPosition_);

						// Next movement calculate based on the last.
						previousTouchPosition_ = lastTouchPosition_;

						touchHandled = true;
						break;
					}
					else if (tempTouch.phase == TouchPhase.Ended || tempTouch.phase == TouchPhase.Canceled)
					{
						lastTouchPosition_ = tempTouch.position;

						// Clearing the flag first lets a new touch start a swipe on the next
						// frame.
						swipeStarted_ = false;

						// Check if we we had an event that finish the swipe.
						if (!swipeEnded_)
						{
							float swipeSpeedMagnitude = swipeSpeedAverage_.magnitude;
							swipeEnded_ = true;

							// Does swipe speed achive mimimum speed ?
							if (swipeSpeedMagnitude >= swipeSpeedMin_)
							{
								EventSwipe(swipeSpeedAverage_);
							}
						}
						// End move is reported even when the swipe was too slow to fire the swipe
						// event.
						EventEndMove(lastTouchPosition_);
						touchHandled = true;
						break;
					}
				}
			}
		}

		// If nothing has been done, it seems this frame, we don't have control swipe on going.
		if (!touchHandled)
		{
			// If the tracked finger vanished without an Ended phase, the swipe is dropped silently
			// with no swipe or end event.
			if (swipeStarted_)
			{
				swipeStarted_ = false;
			}
		}
	}

	//*******************************************************************************************
	// Events.
	private void EventSwipe(Vector2 _swipeSpeed)
	{
		if (eventsSwipe_ != null)
		{
			eventsSwipe_(_swipeSpeed);
		}
	}

	//*******************************************************************************************
	// Events.
	private void EventMove(Vector2 _swipeMove)
	{
		if (eventsMove_ != null)
		{
			eventsMove_(_swipeMove);
		}
	}

	//*******************************************************************************************
	// Events.
	private void EventStartMove(Vector2 _startMove)
	{
		if (eventsStartMove_ != null)
		{
			eventsStartMove_(_startMove);
		}
	}

	//*******************************************************************************************
	// Events.
	private void EventEndMove(Vector2 _endMove)
	{
		if (eventsEndMove_ != null)
		{
			eventsEndMove_(_endMove);
		}
	}

	//*******************************************************************************************
	/// <summary>
	/// AddSwipeListener function.
	/// Add event function to the event function list.
	/// </summary>
	/// <param name="_eventSwipe">Event function called when swipe is completed.</param>
	public void AddSwipeListener(Action<Vector2> _eventSwipe)
	{
		// Removing first prevents the same handler being subscribed twice and called twice per
		// event.
		RemoveSwipeListener(_eventSwipe);
		eventsSwipe_ += _eventSwipe;
	}

	//*******************************************************************************************
	/// <summary>
	/// RemoveSwipeListener function.
	/// Remove event function from the event function list.
	/// </summary>
	/// <param name="_eventSwipe">Event function called when swipe is detected.</param>
	public void RemoveSwipeListener(Action<Vector2> _eventSwipe)
	{
		eventsSwipe_ -= _eventSwipe;
	}


	//*******************************************************************************************
	/// <summary>
	/// AddMoveListener function.
	/// Add event function to the event function list.
	/// </summary>
	/// <param name="_eventMove">Event function called when the finger moves.</param>
	public void AddMoveListener(Action<Vector2> _eventMove)
	{
		RemoveMoveListener(_eventMove);
		eventsMove_ += _eventMove;
	}

	//*******************************************************************************************
	/// <summary>
	/// RemoveMoveListener function.
	/// Remove event function from the event function list.
	/// </summary>
	/// <param name="_eventMove">Event function called when the finger moves.</param>
	public void RemoveMoveListener(Action<Vector2> _eventMove)
	{
		eventsMove_ -= _eventMove;
	}
	
	//*******************************************************************************************
	/// <summary>
	/// AddStartMoveListener function.
	/// Add event function to the event function list.
	/// </summary>
	/// <param name="_eventStartMove">Event function called when move begins.</param>
	public void AddStartMoveListener(Action<Vector2> _eventStartMove)
	{
		RemoveStartMoveListener(_eventStartMove);
		eventsStartMove_ += _eventStartMove;
	}

	//*******************************************************************************************
	/// <summary>
	/// RemoveStartMoveListener function.
	/// Remove event function from the event function list.
	/// </summary>
	/// <param name="_eventStartMove">Event function called when move begins.</param>
	public void RemoveStartMoveListener(Action<Vector2> _eventStartMove)
	{
		eventsStartMove_ -= _eventStartMove;
	}

	//*******************************************************************************************
	/// <summary>
	/// AddEndMoveListener function.
	/// Add event function to the event function list.
	/// </summary>
	/// <param name="_eventEndMove">Event function called when move ends.</param>
	public void AddEndMoveListener(Action<Vector2> _eventEndMove)
	{
		RemoveEndMoveListener(_eventEndMove);
		eventsEndMove_ += _eventEndMove;
	}

	//*******************************************************************************************
	/// <summary>
	/// RemoveEndMoveListener function.
	/// Remove event function from the event function list.
	/// </summary>
	/// <param name="_eventEndMove">Event function called when move ends.</param>
	public void RemoveEndMoveListener(Action<Vector2> _eventEndMove)
	{
		eventsEndMove_ -= _eventEndMove;
	}
}
