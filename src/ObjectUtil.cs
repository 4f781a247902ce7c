using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Дополнительные расширения для работы с объектами типа GameObject.
/// </summary>
public static class ObjectUtil
{
	#region -------------------------------------------- : --------------------------------------------

	/// <summary>
	/// Данные надстроек специального назначения.
	/// </summary>
	private readonly static Dictionary<GameObject, object[]> extraData = new Dictionary<GameObject, object[]>( 128 );

	#endregion

	#region -------------------------------------------- CLEARING ------------------------------------------

	/// <summary>
	/// Удаляет записи об уничтоженных объектах.
	/// </summary>
	public static void ClearDestroyed()
	{
		// Перебираем все надстроек попутно удаляя те у которых нет прикрепленных объектов для закрытия.
		foreach (var data in new Dictionary<GameObject, object[]>( extraData ))
		{
			// The loop walks a copy, because removing from the dictionary while enumerating it
			// throws. Unity's == reports a destroyed object as null even though the key still
			// holds its reference.
			if (data.Key == null) // Если объект не найден.
				extraData.Remove( data.Key ); // Удаляем запись о нем.
		}
	}

	#endregion

	#region -------------------------------------------- DATA ----------------------------------------------

	/// <summary>
	/// Получает данные надстройки по её счету.
	/// </summary>
	public static T GetData<T>( this GameObject gameObject, int index, T defaultValue )
	{
		object[] data = gameObject.GetData() as object[]; // Данные надстроек.
		if (data == null) // Если данных нет.
			return defaultValue; // Возвращаем значение по умолчанию.
		return UnityExtensions.ReadOr( data, index, defaultValue );
	}

	/// <summary>
	/// Получает данные надстроек.
	/// </summary>
	public static object[] GetData( this GameObject gameObject )
	{
		// A null reference throws here, while a destroyed object is still found by its reference.
		if (extraData.TryGetValue( gameObject, out var data )) // Если есть запись о данных.
			return data; // Возвращаем данные.
		return null;
	}

	/// <summary>
	/// Устанавливает данные надстроек.
	/// </summary>
	public static void SetData( this GameObject gameObject, params object[] values )
	{
		// Replaces any earlier values and keeps the caller's array itself, so later changes to
		// that array show through.
		extraData[gameObject] = values;
	}

	/// <summary>
	/// Удаляет данные надстройки.
	/// </summary>
	public static void RemoveData( this GameObject gameObject )
	{
		// Entries otherwise stay until ClearDestroyed, even after the object is destroyed.
		extraData.Remove( gameObject );
	}

	#endregion

	#region -------------------------------------------- DESTROY -------------------------------------------

	/// <summary>
	/// Безопасно уничтожает объект сцены.
	/// </summary>
	public static void SafeDestroy( this GameObject gameObject )
	{
		if (gameObject == null) // Если объект не существует.
			return; // Выходим.

		// Destruction is deferred to the end of the frame, and the object's extra data is not
		// removed here.
		UnityEngine.Object.Destroy( gameObject ); // Уничтожаем объект.
	}

	#endregion

	#region -------------------------------------------- ACTIVE --------------------------------------------

	/// <summary>
	/// Устанавливает активность объекта.
	/// </summary>
	public static void SetActive( this GameObject gameObject, bool active )
	{
		if (gameObject == null) // Если объект не существует.
			return; // Выходим.

		// Compares the object's own flag, not its state within the hierarchy.
		if (gameObject.activeSelf != active) // Если активность объекта отличается.
			gameObject.SetActive( active ); // Устанавливаем активность объекту.
	}

	/// <summary>
	/// Устанавливает активность компонента.
	/// </summary>
	public static void SetActive( this Behaviour behaviour, bool active )
	{
		if (behaviour == null) // Если объект не существует.
			return; // Выходим.

		if (behaviour.enabled != active) // Если активность объекта отличается.
			behaviour.enabled = active; // Устанавливаем активность объекту.
	}

	#endregion
}
