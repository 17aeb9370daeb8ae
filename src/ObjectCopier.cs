using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Copies a component's serialized fields (public or [SerializeField], not [NonSerialized]),
/// as declared by the game's own classes, onto another component of the same type.
/// </summary>
public static class ObjectCopier
{
	public static T AddComponent<T>(GameObject go, T toAdd) where T : Component
	{
		return GetCopyOf(go.AddComponent<T>(), toAdd);
	}

	public static T GetCopyOf<T>(T comp, T other) where T : Component
	{
		for (Type type = typeof(T); type != null && type.Assembly == typeof(ObjectCopier).Assembly; type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false))
					field.SetValue(comp, field.GetValue(other));
			}
		}
		return comp;
	}
}
