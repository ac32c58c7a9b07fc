// Stand-in for the Unity engine: the base of every engine object (names, ids, null when destroyed, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID = 1;

		internal int m_InstanceID;
		internal string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_Dying;

		public Object()
		{
			m_InstanceID = s_NextInstanceID++;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value;
		}

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && (object)o == null)
			{
				return false;
			}
			return CompareBaseObjects(this, o);
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		static bool CompareBaseObjects(Object a, Object b)
		{
			bool aNull = (object)a == null || a.m_Destroyed;
			bool bNull = (object)b == null || b.m_Destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return (object)a == (object)b;
		}

		public static bool operator ==(Object a, Object b)
		{
			return CompareBaseObjects(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !CompareBaseObjects(a, b);
		}

		// Called on a fresh copy made by Instantiate.
		internal virtual void OnCloned()
		{
			m_InstanceID = s_NextInstanceID++;
			m_Destroyed = false;
			m_Dying = false;
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			// Only game objects and components are cloned, a component with its whole object.
			GameObject rootGo = original as GameObject;
			if (rootGo == null)
			{
				// Anything that is neither a GameObject nor a Component fails this cast with an
				// InvalidCastException in this stub, while Unity's Instantiate also clones other
				// objects such as ScriptableObjects.
				rootGo = ((Component)original).gameObject;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Object> clones = new List<Object>();
			CloneTree(rootGo, map, clones);
			for (int i = 0; i < clones.Count; i++)
			{
				RemapFields(clones[i], map);
			}
			GameObject rootClone = (GameObject)map[rootGo];
			Transform t = rootClone.m_Transform;
			t.m_Parent = null;
			t.m_LocalPosition = placed ? position : rootGo.transform.position;
			t.m_LocalRotation = placed ? rotation : rootGo.transform.rotation;
			rootClone.m_Name = rootGo.m_Name + "(Clone)";
			for (int i = 0; i < clones.Count; i++)
			{
				GameObject go = clones[i] as GameObject;
				if (go != null)
				{
					Engine.Register(go);
				}
			}
			if (rootClone.m_ActiveSelf)
			{
				Engine.Activate(rootClone);
			}
			return (Object)map[original];
		}

		static void CloneTree(GameObject go, Dictionary<object, object> map, List<Object> clones)
		{
			GameObject copy = (GameObject)go.MemberwiseClone();
			copy.OnCloned();
			map[go] = copy;
			clones.Add(copy);
			for (int i = 0; i < go.m_Components.Count; i++)
			{
				Component c = go.m_Components[i];
				Component cc = (Component)c.MemberwiseClone();
				cc.OnCloned();
				map[c] = cc;
				clones.Add(cc);
			}
			for (int i = 0; i < go.m_Transform.m_Children.Count; i++)
			{
				CloneTree(go.m_Transform.m_Children[i].m_GameObject, map, clones);
			}
		}

		static Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static FieldInfo[] GetAllFields(Type type)
		{
			FieldInfo[] result;
			if (!s_Fields.TryGetValue(type, out result))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				}
				result = list.ToArray();
				s_Fields[type] = result;
			}
			return result;
		}

		// Points the references of a copy at the clones. Arrays, lists and the game's own [Serializable]
		// classes are copied, as Unity's serialization does; what Unity does not serialize (dictionaries,
		// delegates, other classes) takes the value a newly constructed object has.
		static void RemapFields(object obj, Dictionary<object, object> map)
		{
			object fresh = null;
			if (obj is Component && !(obj is Transform))
			{
				try
				{
					fresh = Activator.CreateInstance(obj.GetType(), true);
				}
				catch (Exception)
				{
					fresh = null;
				}
			}
			FieldInfo[] fields = GetAllFields(obj.GetType());
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo f = fields[i];
				// Primitive and enum fields keep the memberwise-copied value here whether they are
				// public or private, while Unity clones through serialization, so in Unity a
				// private field without [SerializeField] starts at its initializer value in the
				// clone.
				if (f.FieldType.IsPrimitive || f.FieldType.IsEnum)
				{
					continue;
				}
				object v = f.GetValue(obj);
				object nv;
				if (!TryCopy(v, map, out nv))
				{
					nv = fresh != null ? f.GetValue(fresh) : v;
				}
				if (!object.ReferenceEquals(v, nv))
				{
					f.SetValue(obj, nv);
				}
			}
		}

		static bool TryCopy(object v, Dictionary<object, object> map, out object copy)
		{
			copy = v;
			if (v == null || v is string || v is Object || v.GetType().IsValueType)
			{
				object mapped;
				if (v is Object && map.TryGetValue(v, out mapped))
				{
					copy = mapped;
				}
				return true;
			}
			if (map.TryGetValue(v, out copy))
			{
				return true;
			}
			copy = v;
			Type t = v.GetType();
			if (t.IsArray)
			{
				Array a = (Array)((Array)v).Clone();
				map[v] = a;
				Type e = t.GetElementType();
				if (a.Rank == 1 && !e.IsPrimitive && !e.IsEnum)
				{
					for (int i = 0; i < a.Length; i++)
					{
						object item;
						TryCopy(a.GetValue(i), map, out item);
						a.SetValue(item, i);
					}
				}
				copy = a;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList l = (IList)Activator.CreateInstance(t);
				map[v] = l;
				for (int i = 0; i < src.Count; i++)
				{
					object item;
					TryCopy(src[i], map, out item);
					l.Add(item);
				}
				copy = l;
				return true;
			}
			if (t.IsSerializable && !(v is Delegate) && (t.Namespace == null || !t.Namespace.StartsWith("System")))
			{
				copy = s_MemberwiseClone.Invoke(v, null);
				map[v] = copy;
				RemapFields(copy, map);
				return true;
			}
			return false;
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj == null)
			{
				return;
			}
			Engine.DestroyLater(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj == null)
			{
				return;
			}
			// allowDestroyingAssets is ignored in this stub, while Unity refuses to destroy an
			// asset unless it is true.
			Engine.DestroyNow(obj);
		}

		// Levels are only loaded additively: nothing is ever unloaded.
		public static void DontDestroyOnLoad(Object target)
		{
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return FindAll<Object>(type, false);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindAll<T>(typeof(T), false);
		}

		// The scene's objects and components of a type, those of inactive objects too if asked.
		internal static T[] FindAll<T>(Type type, bool includeInactive) where T : Object
		{
			List<T> result = new List<T>();
			GameObject[] all = Engine.SceneObjects();
			for (int i = 0; i < all.Length; i++)
			{
				GameObject go = all[i];
				if (!includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add((T)(Object)go);
				}
				for (int j = 0; j < go.m_Components.Count; j++)
				{
					if (type.IsInstanceOfType(go.m_Components[j]))
					{
						result.Add((T)(Object)go.m_Components[j]);
					}
				}
			}
			return result.ToArray();
		}
	}
}
