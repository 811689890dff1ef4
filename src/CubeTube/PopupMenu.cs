using System;
using UnityEngine;
using UnityEngine.UI;

namespace CubeTube
{
	/// <summary>
	/// A popup with a title, a text and up to two buttons, faded in and out with a MoverTimer.
	/// </summary>
	public class PopupMenu : MonoBehaviour
	{
		private const float FADE_TIME = 0.2f;

		public Text titleText_;
		public Text descriptionText_;
		public GameObject button1_;
		public GameObject button2_;
		public Text button1Text_;
		public Text button2Text_;
		public CanvasGroup canvasGroup_;

		private MoverTimer moverTimer_;

		/// <summary>
		/// True only while fully shown, so presses during a fade or a hide are ignored.
		/// </summary>
		private bool isShown_;

		private Action<PopupMenu> eventShown_;
		private Action<PopupMenu> eventButton1Pressed_;
		private Action<PopupMenu> eventButton2Pressed_;
		private Action<PopupMenu> eventHidden_;
		private Action<float> eventProgress_;

		/// <summary>
		/// A null button text hides that button. Progress gets the visibility, 0 to 1.
		/// </summary>
		public void ShowMenu(string _title, string _text, Action<PopupMenu> _started, Action<PopupMenu> _shown, string _button1, Action<PopupMenu> _button1Pressed, string _button2, Action<PopupMenu> _button2Pressed, Action<float> _progress)
		{
			titleText_.text = _title;
			descriptionText_.text = _text;
			SetButton(button1_, button1Text_, _button1);
			SetButton(button2_, button2Text_, _button2);

			isShown_ = false;
			eventShown_ = _shown;
			eventButton1Pressed_ = _button1Pressed;
			eventButton2Pressed_ = _button2Pressed;
			eventProgress_ = _progress;

			// Alpha is set to 0 before activating so the popup doesn't appear for one frame.
			canvasGroup_.alpha = 0.0f;

			MenuFlow.Instance.ShowMenuUI(transform);

			MassUtils.SetActive(gameObject, true);
			gameObject.transform.SetAsLastSibling();

			if (moverTimer_ == null)
			{
				moverTimer_ = MoverTimer.GetMover(gameObject);
			}

			if (_started != null)
			{
				_started(this);
			}

			moverTimer_.MoveTo(FADE_TIME, 0.0f, 1.0f, EventShowSuccess, EventMoveToProgress);
		}

		private void SetButton(GameObject _button, Text _buttonText, string _text)
		{
			MassUtils.SetActive(_button, _text != null);
			if (_text != null)
			{
				_buttonText.text = _text;
			}
		}

		/// <summary>
		/// Fades out from the current visibility, so a hide that comes while the popup is still
		/// fading in turns it back. _hidden (null allowed) is called once the popup is inactive and
		/// may show the next popup.
		/// </summary>
		public void HideMenu(Action<PopupMenu> _hidden)
		{
			isShown_ = false;
			eventHidden_ = _hidden;

			moverTimer_.MoveTo(FADE_TIME * canvasGroup_.alpha, canvasGroup_.alpha, 0.0f, EventHideSuccess, EventMoveToProgress);
		}

		public void Button1Pressed()
		{
			if (isShown_ && eventButton1Pressed_ != null)
			{
				eventButton1Pressed_(this);
			}
		}

		public void Button2Pressed()
		{
			if (isShown_ && eventButton2Pressed_ != null)
			{
				eventButton2Pressed_(this);
			}
		}

		private void EventShowSuccess()
		{
			isShown_ = true;

			if (eventShown_ != null)
			{
				eventShown_(this);
			}
		}

		private void EventHideSuccess()
		{
			MenuFlow.Instance.HideMenuUI(transform);

			MassUtils.SetActive(gameObject, false);

			if (eventHidden_ != null)
			{
				eventHidden_(this);
			}
		}

		private void EventMoveToProgress(float _progress)
		{
			canvasGroup_.alpha = _progress;

			if (eventProgress_ != null)
			{
				eventProgress_(_progress);
			}
		}
	}
}
