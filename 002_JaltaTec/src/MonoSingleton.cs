using UnityEngine;

/// <summary>
/// Lazily finds the component in the scene or creates one, and initializes it once.
/// </summary>
public class MonoSingleton<T> : SingletonBasis<T> where T : MonoSingleton<T>
{
	/// <summary>
	/// Блокировка перед созданием
	/// для потокобезопасности
	/// </summary>
	static readonly object locker = new object();

	/// <summary>
	/// Геттер временного инстанса
	/// </summary>
	public static T Instance
	{
		get
		{
			lock (locker)
			{
				// The Unity null check treats a destroyed Unity object as missing, so a new
				// instance is found or created here.
				if (_instance == null)
				{
					_instance = FindObjectOfType<T>();

					if (_instance.IsNull())
					{
						_instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}

					// This guards against running InitializeInstance twice if Awake has already
					// initialized a found instance.
					if (!_instance.isInitialized)
					{
						_instance.InitializeInstance();
					}
				}
			}

			return _instance;
		}
	}
}
