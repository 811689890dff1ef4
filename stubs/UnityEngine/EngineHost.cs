// Stand-in for the Unity engine: the host's side, what the player loop and the device do (for the start and tests).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static bool quitRequested_;
		internal static List<string> log_ = new List<string>();
		static Touch[] nextTouches_ = new Touch[0];
		static List<KeyCode> nextKeys_ = new List<KeyCode>();

		/// <summary>Every line that Debug.Log printed.</summary>
		public static List<string> Log { get { return log_; } }

		/// <summary>Exceptions thrown by the game's messages, coroutines and invokes (logged, as Unity does).</summary>
		public static List<Exception> Exceptions { get; } = new List<Exception>();

		public static bool QuitRequested { get { return quitRequested_; } }

		public static string PersistentDataPath
		{
			get { return Application.persistentDataPath; }
			set { Application.persistentDataPath = value; }
		}

		internal static void ReportException(Exception _exception)
		{
			Exceptions.Add(_exception);
			Console.Error.WriteLine(_exception);
		}

		/// <summary>The touches of the next frame.</summary>
		public static void SetTouches(params Touch[] _touches)
		{
			nextTouches_ = _touches;
		}

		/// <summary>A key pressed down in the next frame.</summary>
		public static void PressKey(KeyCode _key)
		{
			nextKeys_.Add(_key);
		}

		/// <summary>
		/// One frame: Start where due, Update, coroutines, invokes, LateUpdate.
		/// </summary>
		public static void RunFrame(float _deltaTime)
		{
			Engine.frame_++;
			Time.deltaTime = _deltaTime;
			Time.smoothDeltaTime = _deltaTime;
			Time.time += _deltaTime;
			Input.touches_ = nextTouches_;
			Input.keysDown_ = nextKeys_;
			nextTouches_ = new Touch[0];
			nextKeys_ = new List<KeyCode>();

			Component[] components = Engine.components_.ToArray();
			foreach (Component component in components)
			{
				if (component.live_ && !component.started_)
				{
					component.started_ = true;
					Engine.Send(component, "Start");
				}
			}
			Send(components, "Update");
			foreach (Component component in components)
			{
				if (component is MonoBehaviour monoBehaviour && !component.destroyed_ && component.gameObject_.activeInHierarchy)
				{
					foreach (Coroutine coroutine in monoBehaviour.coroutines_.ToArray())
					{
						Engine.StepCoroutine(monoBehaviour, coroutine);
					}
				}
			}
			foreach (Engine.Invocation invoke in Engine.invokes_.ToArray())
			{
				if (Time.time >= invoke.time_ && Engine.invokes_.Contains(invoke))
				{
					if (invoke.rate_ > 0f)
					{
						invoke.time_ += invoke.rate_;
					}
					else
					{
						Engine.invokes_.Remove(invoke);
					}
					Engine.Send(invoke.owner_, invoke.method_);
				}
			}
			Send(components, "LateUpdate");
		}

		static void Send(Component[] _components, string _message)
		{
			foreach (Component component in _components)
			{
				if (component.live_ && component.started_)
				{
					Engine.Send(component, _message);
				}
			}
		}

		/// <summary>OnApplicationFocus to every active behaviour.</summary>
		public static void SendApplicationFocus(bool _focus)
		{
			foreach (Component component in Engine.components_.ToArray())
			{
				if (component.live_)
				{
					Engine.Send(component, "OnApplicationFocus", _focus);
				}
			}
		}

		/// <summary>Destroys every object, so a new scene starts clean.</summary>
		public static void DestroyAll()
		{
			foreach (GameObject gameObject in Engine.gameObjects_.ToArray())
			{
				if (gameObject.transform.parent == null)
				{
					Engine.DestroyGameObject(gameObject);
				}
			}
			Engine.invokes_.Clear();
			nextTouches_ = new Touch[0];
			nextKeys_ = new List<KeyCode>();
			Input.touches_ = nextTouches_;
			quitRequested_ = false;
			log_.Clear();
			Exceptions.Clear();
		}
	}
}
