// Stand-in for the Unity engine: Object, GameObject and components with Unity's life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string name_;
		internal bool destroyed_;

		public virtual string name { get { return name_; } set { name_ = value; } }

		static bool IsNull(Object _object)
		{
			return ReferenceEquals(_object, null) || _object.destroyed_;
		}

		public static bool operator ==(Object _a, Object _b)
		{
			return IsNull(_a) ? IsNull(_b) : !IsNull(_b) && ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b)
		{
			return !(_a == _b);
		}

		public static implicit operator bool(Object _object)
		{
			return !IsNull(_object);
		}

		/// <summary>
		/// This stub returns only the name, while Unity's ToString appends the type in parentheses,
		/// as in "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Deep copy of a GameObject (or of a component's GameObject): children and components, serialized
		/// fields copied, references inside the copied hierarchy pointing at the copy. The copy sits at the root.
		/// </summary>
		public static T Instantiate<T>(T _original) where T : Object
		{
			// A null original ends in a NullReferenceException at this cast in this stub; Unity
			// throws an ArgumentException saying the object to instantiate is null.
			GameObject source = _original as GameObject ?? ((Component)(Object)_original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Engine.CloneHierarchy(source, null, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component component && !(component is Transform))
				{
					Engine.CopyFields(component, (Component)pair.Value, map);
				}
			}
			copy.activeSelf_ = source.activeSelf_;
			Engine.Refresh(copy);
			return (T)map[_original];
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Component component in Engine.components_.ToArray())
			{
				if (component is T found && !component.destroyed_ && component.gameObject.activeInHierarchy)
				{
					return found;
				}
			}
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal bool activeSelf_ = true;
		internal List<Component> components_ = new List<Component>();
		private Transform transform_;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string _name, params Type[] _components)
		{
			name = _name;
			transform_ = Array.IndexOf(_components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			transform_.gameObject_ = this;
			components_.Add(transform_);
			Engine.gameObjects_.Add(this);
			foreach (Type type in _components)
			{
				if (type != typeof(RectTransform))
				{
					AddComponent(type);
				}
			}
		}

		public Transform transform { get { return transform_; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy
		{
			get { return !destroyed_ && activeSelf_ && (transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool _value)
		{
			// A destroyed object is silently left alone in this stub; Unity throws a
			// MissingReferenceException.
			if (activeSelf_ != _value && !destroyed_)
			{
				activeSelf_ = _value;
				Engine.Refresh(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type _type)
		{
			Component component = (Component)Activator.CreateInstance(_type, true);
			component.gameObject_ = this;
			components_.Add(component);
			Engine.components_.Add(component);
			Engine.RefreshComponent(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components_)
			{
				if (component is T found)
				{
					return found;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
		{
			List<T> found = new List<T>();
			Engine.Collect(this, found, _includeInactive);
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject gameObject_;
		internal bool awoken_;
		internal bool live_;
		internal bool started_;

		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_.transform; } }
		public override string name { get { return gameObject_.name; } set { gameObject_.name = value; } }

		public T GetComponent<T>()
		{
			return gameObject_.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
		{
			return gameObject_.GetComponentsInChildren<T>(_includeInactive);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ != value)
				{
					enabled_ = value;
					Engine.RefreshComponent(this);
				}
			}
		}

		public bool isActiveAndEnabled { get { return live_; } }
	}

	public class Coroutine
	{
		internal IEnumerator routine_;
		internal bool done_;
		internal int frame_;
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> coroutines_ = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			// The coroutine starts even on an inactive object in this stub; Unity logs an error
			// and does not start it.
			Coroutine coroutine = new Coroutine { routine_ = _routine, frame_ = -1 };
			coroutines_.Add(coroutine);
			Engine.StepCoroutine(this, coroutine);
			return coroutine;
		}

		public void InvokeRepeating(string _methodName, float _time, float _repeatRate)
		{
			Engine.invokes_.Add(new Engine.Invocation { owner_ = this, method_ = _methodName, time_ = Time.time + _time, rate_ = _repeatRate });
		}

		public void CancelInvoke(string _methodName)
		{
			Engine.invokes_.RemoveAll(_invoke => _invoke.owner_ == this && _invoke.method_ == _methodName);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	/// <summary>
	/// The engine's bookkeeping: every object and component, messages by name, coroutines and invokes.
	/// </summary>
	internal static class Engine
	{
		internal class Invocation
		{
			public MonoBehaviour owner_;
			public string method_;
			public float time_;
			public float rate_;
		}

		internal static List<GameObject> gameObjects_ = new List<GameObject>();
		internal static List<Component> components_ = new List<Component>();
		internal static List<Invocation> invokes_ = new List<Invocation>();
		internal static int frame_;
		static Dictionary<(Type, string), MethodInfo> messages_ = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo FindMessage(Type _type, string _name)
		{
			MethodInfo method;
			if (!messages_.TryGetValue((_type, _name), out method))
			{
				for (Type type = _type; method == null && type != null && type != typeof(Component); type = type.BaseType)
				{
					foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (candidate.Name == _name && candidate.GetParameters().Length == (_name == "OnApplicationFocus" ? 1 : 0))
						{
							method = candidate;
						}
					}
				}
				messages_[(_type, _name)] = method;
			}
			return method;
		}

		internal static void Send(Component _component, string _name, params object[] _arguments)
		{
			MethodInfo method = FindMessage(_component.GetType(), _name);
			if (method == null)
			{
				return;
			}
			try
			{
				// The return value is dropped, so a Start or other message written as an
				// IEnumerator is never stepped in this stub; Unity runs such a Start as a
				// coroutine.
				method.Invoke(_component, _arguments.Length == 0 ? null : _arguments);
			}
			catch (TargetInvocationException exception)
			{
				EngineHost.ReportException(exception.InnerException);
			}
		}

		internal static void Refresh(GameObject _gameObject)
		{
			foreach (Component component in _gameObject.components_.ToArray())
			{
				RefreshComponent(component);
			}
			Transform transform = _gameObject.transform;
			for (int i = 0; i < transform.children_.Count; i++)
			{
				Refresh(transform.children_[i].gameObject);
			}
		}

		/// <summary>
		/// Awake on first activation, OnEnable/OnDisable when the component's active-and-enabled state changes.
		/// </summary>
		internal static void RefreshComponent(Component _component)
		{
			bool active = !_component.destroyed_ && _component.gameObject_.activeInHierarchy;
			if (active && !_component.awoken_)
			{
				_component.awoken_ = true;
				Send(_component, "Awake");
				active = !_component.destroyed_ && _component.gameObject_.activeInHierarchy;
			}
			bool live = active && (!(_component is Behaviour behaviour) || behaviour.enabled_);
			if (live != _component.live_)
			{
				_component.live_ = live;
				if (!live && _component is MonoBehaviour monoBehaviour && !active)
				{
					monoBehaviour.coroutines_.Clear();
				}
				Send(_component, live ? "OnEnable" : "OnDisable");
			}
		}

		internal static void DestroyGameObject(GameObject _gameObject)
		{
			if (_gameObject.destroyed_)
			{
				return;
			}
			Transform transform = _gameObject.transform;
			foreach (Transform child in transform.children_.ToArray())
			{
				DestroyGameObject(child.gameObject);
			}
			foreach (Component component in _gameObject.components_.ToArray())
			{
				DestroyComponent(component);
			}
			_gameObject.destroyed_ = true;
			if (transform.parent_ != null)
			{
				transform.parent_.children_.Remove(transform);
			}
			gameObjects_.Remove(_gameObject);
		}

		internal static void DestroyComponent(Component _component)
		{
			if (_component.live_)
			{
				_component.live_ = false;
				Send(_component, "OnDisable");
			}
			if (_component.awoken_)
			{
				Send(_component, "OnDestroy");
			}
			_component.destroyed_ = true;
			if (_component is MonoBehaviour monoBehaviour)
			{
				monoBehaviour.coroutines_.Clear();
			}
			invokes_.RemoveAll(_invoke => _invoke.owner_ == _component);
			components_.Remove(_component);
		}

		internal static void Collect<T>(GameObject _gameObject, List<T> _found, bool _includeInactive)
		{
			if (!_includeInactive && !_gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in _gameObject.components_)
			{
				if (component is T found)
				{
					_found.Add(found);
				}
			}
			foreach (Transform child in _gameObject.transform.children_)
			{
				Collect(child.gameObject, _found, _includeInactive);
			}
		}

		internal static void StepCoroutine(MonoBehaviour _owner, Coroutine _coroutine)
		{
			if (_coroutine.frame_ == frame_)
			{
				return;
			}
			_coroutine.frame_ = frame_;
			object current = _coroutine.routine_.Current;
			// Any other yielded value, such as a WaitForSeconds or a nested IEnumerator, only
			// resumes the routine on the next frame in this stub; Unity waits for the time or runs
			// the nested routine.
			if (current is WWW www && !www.isDone || current is Coroutine inner && !inner.done_)
			{
				return;
			}
			bool next;
			try
			{
				next = _coroutine.routine_.MoveNext();
			}
			catch (Exception exception)
			{
				EngineHost.ReportException(exception);
				next = false;
			}
			if (!next)
			{
				_coroutine.done_ = true;
				_owner.coroutines_.Remove(_coroutine);
			}
		}

		internal static GameObject CloneHierarchy(GameObject _source, Transform _parent, Dictionary<Object, Object> _map)
		{
			GameObject copy = new GameObject(_source.name, _source.transform is RectTransform ? new Type[] { typeof(RectTransform) } : new Type[0]);
			copy.activeSelf_ = _parent != null && _source.activeSelf_;
			_map[_source] = copy;
			Transform from = _source.transform;
			Transform to = copy.transform;
			to.parent_ = _parent;
			if (_parent != null)
			{
				_parent.children_.Add(to);
			}
			to.localPosition_ = from.localPosition_;
			to.localRotation_ = from.localRotation_;
			to.localScale_ = from.localScale_;
			if (from is RectTransform rect)
			{
				((RectTransform)to).rect = rect.rect;
			}
			_map[from] = to;
			foreach (Component component in _source.components_)
			{
				if (!(component is Transform))
				{
					Component added = (Component)Activator.CreateInstance(component.GetType(), true);
					added.gameObject_ = copy;
					if (component is Behaviour behaviour)
					{
						((Behaviour)added).enabled_ = behaviour.enabled_;
					}
					copy.components_.Add(added);
					components_.Add(added);
					_map[component] = added;
				}
			}
			foreach (Transform child in from.children_)
			{
				CloneHierarchy(child.gameObject, to, _map);
			}
			return copy;
		}

		/// <summary>
		/// Copies what Unity serializes: public fields of game scripts, all fields of engine components.
		/// </summary>
		internal static void CopyFields(Component _from, Component _to, Dictionary<Object, Object> _map)
		{
			for (Type type = _from.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				bool engineType = type.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Private fields marked SerializeField are skipped in game scripts in this
					// stub, unlike Unity, which copies them.
					if (engineType || (field.IsPublic && !field.IsNotSerialized))
					{
						field.SetValue(_to, CopyValue(field.GetValue(_from), _map));
					}
				}
			}
		}

		static object CopyValue(object _value, Dictionary<Object, Object> _map)
		{
			if (_value == null || _value is Delegate)
			{
				// A delegate field comes out null on the copy in this stub; Unity does not
				// serialize it, so the copy keeps the value its own initializer gave.
				return null;
			}
			if (_value is Object unityObject)
			{
				Object mapped;
				return _map.TryGetValue(unityObject, out mapped) ? mapped : unityObject;
			}
			Type type = _value.GetType();
			if (type.IsPrimitive || type.IsEnum || _value is string)
			{
				return _value;
			}
			if (_value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), _map), i);
				}
				return copy;
			}
			if (_value is IList list && type.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object element in list)
				{
					copy.Add(CopyValue(element, _map));
				}
				return copy;
			}
			if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))
			{
				object copy = type.IsValueType ? _value : Activator.CreateInstance(type, true);
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					field.SetValue(copy, CopyValue(field.GetValue(_value), _map));
				}
				return copy;
			}
			// A Dictionary, or any class without [Serializable], ends up shared by the original
			// and the copy in this stub; Unity does not copy such a field, so the copy keeps its
			// own initial value.
			return _value;
		}
	}
}
