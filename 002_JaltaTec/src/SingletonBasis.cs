using UnityEngine;

/// <summary>
/// Shared state for the singletons. _instance is static per closed generic type, so each T has its
/// own slot.
/// </summary>
public class SingletonBasis<T> : MonoBehaviour where T : SingletonBasis<T>
{
	/// <summary>
	/// Инициализирован ли экземпляр
	/// </summary>
	protected bool isInitialized { get; private set; }

	/// <summary>
	/// Область видимости переменной для инстанса
	/// Может больть определена любым одним классом.
	/// Вызываемый реализованный шаблон "синглтон" (Singleton).
	/// </summary>
	protected static volatile T _instance;

	/// <summary>
	/// These flags are applied once, after InitializeInstance, to deactivate the object or disable
	/// the script.
	/// </summary>
	[Header("Singleton options")]
	public bool EnableGameObjectOnAwake = true;
	public bool EnableScriptOnAwake = true;

	/// <summary>
	/// Возвращает истину, если синглтон был кем-то ранее получен.
	/// Возвращает ложь, если синглтон не находится в сцене и не был
	/// получен кем-либо.
	/// </summary>
	/// <value><c>истина</c> если имеет экземпляр; а <c>ложь</c>.</value>
	public static bool HasInstance
	{
		get
		{
			return _instance != null;
		}
	}

	/// <summary>
	/// Вызывается в начале создания экземпляра синглтона.
	/// Можно перегружать для конкретной реализации синглтона.
	/// </summary>
	protected virtual void InitializeInstance()
	{

	}

	/// <summary>
	/// Перегрузка OnAwake без remove контроля
	/// </summary>
	protected virtual void Awake()
	{
		// Присвоить объект инстансу синглтона
		// если будет так, что инстанса не существует
		if (_instance == null)
		{
			// Only the first Awake claims the instance. Duplicates skip initialization entirely.
			_instance = GetComponent<T>();
			InitializeSingleton();
		}
	}

	protected void InitializeSingleton()
	{
		// Setting isInitialized before InitializeInstance prevents re-entry if an override touches
		// Instance.
		if (isInitialized)
		{
			return;
		}

		isInitialized = true;
		InitializeInstance();
		SetActivationStates();
	}

	/// <summary>
	/// Синхронизация состояний активации компонента и его скрипта
	/// при создании
	/// </summary>
	private void SetActivationStates()
	{
		if (!EnableGameObjectOnAwake)
		{
			// Deactivating the object also stops its Update calls, while code holding the instance
			// can still use it.
			gameObject.SetActive(false);
		}

		if (!EnableScriptOnAwake)
		{
			enabled = false;
		}
	}
}
