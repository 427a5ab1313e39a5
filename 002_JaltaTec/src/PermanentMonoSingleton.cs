/*
 * Awake or the Instance getter, whichever runs first, claims the static slot and marks the object
 * DontDestroyOnLoad so it survives scene loads.
 */
using UnityEngine;

public class PermanentMonoSingleton<T> : SingletonBasis<T> where T : PermanentMonoSingleton<T>
{
	protected override void Awake()
	{
		// A later copy's Awake does nothing, so the first claimed object stays the instance.
		if (_instance == null)
		{
			_instance = GetComponent<T>();

			DontDestroyOnLoad(this.gameObject);
			InitializeSingleton();
		}
	}

	/// <summary>
	/// Геттер синглтона
	/// </summary>
	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();

				if (_instance == null)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}

				DontDestroyOnLoad(_instance.gameObject);

				// AddComponent already ran Awake, so this returns early there.
				_instance.InitializeSingleton();
			}
			return _instance;
		}
	}
}
