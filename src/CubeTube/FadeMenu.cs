/*
 * Shows a full-screen fade overlay whose canvas-group alpha is animated by a MoverTimer.
 * ShowFadeIn runs alpha from 1 to 0 and ShowFadeOut runs it from 0 to 1. Both first register the
 * overlay with MenuFlow, bring it to the top and call the start callback. When the fade completes,
 * the overlay is unregistered and deactivated, and then the end callback runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CubeTube
{
	public class FadeMenu : MonoBehaviour
	{
		private const float FADE_TIME = 0.2f;

		public CanvasGroup canvasGroup_;

		private MoverTimer moverTimer_;

		/// <summary>
		/// Callbacks for the current fade; the next Show call overwrites them.
		/// </summary>
		private System.Action eventFadeStart_;
		private System.Action eventFadeEnd_;
		private System.Action<float> eventFadeProgress_;

		/// <summary>
		/// The timer is fetched once and reused by every fade on this object.
		/// </summary>
		private void SetMoverTimer()
		{
			if (moverTimer_ == null)
			{
				moverTimer_ = MoverTimer.GetMover(gameObject);
			}
		}

		public void ShowFadeIn(Action _eventFadeStart = null, Action _eventFadeEnd = null, Action<float> _eventFadeProgress = null, float _time = FADE_TIME)
		{
			MenuFlow.Instance.ShowMenuUI(transform);

			MassUtils.SetActive(gameObject, true);
			gameObject.transform.SetAsLastSibling();
			
			SetMoverTimer();

			eventFadeStart_ = _eventFadeStart;
			eventFadeEnd_ = _eventFadeEnd;
			eventFadeProgress_ = _eventFadeProgress;

			if (eventFadeStart_ != null)
			{
				eventFadeStart_();
			}

			moverTimer_.MoveTo(_time, 1.0f, 0.0f, EventMoveToSuccess, EventMoveToProgress);
		}

		public void ShowFadeOut(Action _eventFadeStart = null, Action _eventFadeEnd = null, Action<float> _eventFadeProgress = null, float _time = FADE_TIME)
		{
			MenuFlow.Instance.ShowMenuUI(transform);

			MassUtils.SetActive(gameObject, true);
			gameObject.transform.SetAsLastSibling();

			SetMoverTimer();

			eventFadeStart_ = _eventFadeStart;
			eventFadeEnd_ = _eventFadeEnd;
			eventFadeProgress_ = _eventFadeProgress;

			if (eventFadeStart_ != null)
			{
				eventFadeStart_();
			}

			moverTimer_.MoveTo(_time, 0.0f, 1.0f, EventMoveToSuccess, EventMoveToProgress);
		}

		private void EventMoveToSuccess()
		{
			MenuFlow.Instance.HideMenuUI(transform);

			MassUtils.SetActive(gameObject, false);

			if (eventFadeEnd_ != null)
			{
				eventFadeEnd_();
			}
		}

		private void EventMoveToProgress(float _progress)
		{
			canvasGroup_.alpha = _progress;

			if (eventFadeProgress_ != null)
			{
				eventFadeProgress_(_progress);
			}
		}
	}
}
