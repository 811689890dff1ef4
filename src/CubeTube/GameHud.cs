/*
 * A HUD canvas that fades in through a MoverTimer and is registered with MenuFlow while it is
 * shown. When the application regains focus, it asks MenuFlow to move from the game to the pause
 * menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CubeTube
{
	public class GameHud : MonoBehaviour
	{
		private const float FADE_TIME = 0.2f;

		public CanvasGroup canvasGroup_;

		private MoverTimer moverTimer_;

		private void SetMoverTimer()
		{
			if (moverTimer_ == null)
			{
				moverTimer_ = MoverTimer.GetMover(gameObject);
			}
		}

		public void ShowMenu(float _timer, Action _fadeInSuccess, Action<float> _fadeInProgress)
		{
			SetMoverTimer();

			// Alpha is zeroed before activation so the HUD does not appear at its previous
			// opacity. SetFadeProgress lets callers apply later values.
			canvasGroup_.alpha = 0.0f;

			MenuFlow.Instance.ShowMenuUI(transform);

			gameObject.SetActive(true);
			gameObject.transform.SetAsLastSibling();

			moverTimer_.MoveTo(_timer, 0.0f, 1.0f, _fadeInSuccess, _fadeInProgress);
		}

		public void HideMenu()
		{
			gameObject.SetActive(false);

			MenuFlow.Instance.HideMenuUI(transform);
		}

		public void SetFadeProgress(float _progress)
		{
			canvasGroup_.alpha = _progress;
		}

		private void OnApplicationFocus(bool focusStatus)
		{
			if (focusStatus)
			{
				MenuFlow.Instance.StartGameToPauseMenuTransition();
			}
		}
	}
}
