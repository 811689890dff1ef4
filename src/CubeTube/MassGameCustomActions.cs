/*
 * A static event hub through which game code announces summary and main menu starts, distance
 * changes, shares and skin unlocks. Each event has an Add method that removes the delegate first,
 * so repeated registration leaves one subscription. It also has a Remove method and a raise method
 * that does nothing when nobody listens. Because the events are static, subscriptions outlive any
 * instance, so subscribers must remove themselves, as MassGameCustom does in OnDisable.
 */
using System;
using UnityEngine;

namespace CubeTube
{
	public class MassGameCustomActions : MonoBehaviour
	{
		//Distance change
		private static event Action<float> eventChangeDistance_;

		//Share action
		private static event Action eventShare_;

		//Unlocked action

		private static event Action<int> eventSkinsUnlocked_;

		/// <summary>
		/// The arguments are the score and whether ads may be shown; MassGameCustom uses them to
		/// decide on the summary interstitial.
		/// </summary>
		private static event Action<int, bool> eventStartSummaryMenu_;

		public static void AddStartSummaryMenuListener(Action<int, bool> _eventStartSummaryMenu)
		{
			// Removing first makes registration idempotent: adding the same handler twice still
			// invokes it once per event.
			RemoveStartSummaryMenuListener(_eventStartSummaryMenu);
			eventStartSummaryMenu_ += _eventStartSummaryMenu;
		}

		public static void RemoveStartSummaryMenuListener(Action<int, bool> _eventStartSummaryMenu)
		{
			eventStartSummaryMenu_ -= _eventStartSummaryMenu;
		}

		public static void EventStartSummaryMenu(int _score, bool _canShowAds)
		{
			// The null check skips invoking an event that has no subscribers.
			if (eventStartSummaryMenu_ != null)
			{
				eventStartSummaryMenu_(_score, _canShowAds);
			}
		}

		/////

		private static event Action<bool> eventStartMainMenu_;

		public static void AddStartMainMenuListener(Action<bool> _eventStartMainMenu)
		{
			RemoveStartMainMenuListener(_eventStartMainMenu);
			eventStartMainMenu_ += _eventStartMainMenu;
		}

		public static void RemoveStartMainMenuListener(Action<bool> _eventStartMainMenu)
		{
			eventStartMainMenu_ -= _eventStartMainMenu;
		}

		public static void EventStartMainMenu(bool _canShowAds)
		{
			if (eventStartMainMenu_ != null)
			{
				eventStartMainMenu_(_canShowAds);
			}
		}
		//------ Distance

		public static void EventChangeDistance(float _distance)
		{
			if (eventChangeDistance_ != null)
			{
				eventChangeDistance_(_distance);
			}
		}

		public static void AddChangeDistanceListener(Action<float> _eventChangeDistance)
		{
			RemoveChangeDistanceListener(_eventChangeDistance);

			eventChangeDistance_ += _eventChangeDistance;
		}

		public static void RemoveChangeDistanceListener(Action<float> _eventChangeDistance)
		{
			eventChangeDistance_ -= _eventChangeDistance;
		}

		//--------- Share

		public static void EventShare()
		{
			if (eventShare_ != null)
			{
				eventShare_();
			}
		}

		public static void AddShareListener(Action _eventShare)
		{
			RemoveShareListener(_eventShare);

			eventShare_ += _eventShare;
		}

		public static void RemoveShareListener(Action _eventShare)
		{
			eventShare_ -= _eventShare;
		}

		//--------- Skin Unlocked

		public static void EventSkinsUnlocked(int _skinsUnlocked)
		{
			if (eventSkinsUnlocked_ != null)
			{
				eventSkinsUnlocked_(_skinsUnlocked);
			}
		}

		public static void AddSkinsUnlockedListener(Action<int> _eventSkinsUnlocked)
		{
			RemoveSkinsUnlockedListener(_eventSkinsUnlocked);

			eventSkinsUnlocked_ += _eventSkinsUnlocked;
		}

		public static void RemoveSkinsUnlockedListener(Action<int> _eventSkinsUnlocked)
		{
			eventSkinsUnlocked_ -= _eventSkinsUnlocked;
		}
	}
}
