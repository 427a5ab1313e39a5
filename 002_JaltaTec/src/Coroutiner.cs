using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// MonoBehaviour для запуска корутин вне None MonoBehaviour объектов и сервисов.
/// </summary>
public class Coroutiner : MonoBehaviour
{
	/// <summary>
	/// Статический флаг для предотвращения нескольких одновременных вызовов выгрузки ресурсов
	/// </summary>
	private static bool isUnloadingAssets;

	/// <summary>
	/// Статический экземпляр корутинера
	/// </summary>
	private static Coroutiner _instance;

	/// <summary>
	/// Свойство для доступа к статическому экземпляру корутинера
	/// </summary>
	private static Coroutiner instance
	{
		// Outside play mode this returns null, so RunCoroutine, HaltCoroutine and InvokeDelayed
		// throw there.
		get
		{
			if (!Application.isPlaying)
			{
				return null;
			}

			// The host object is created on first use, and again whenever Unity has destroyed the
			// previous one.
			if (_instance == null)
			{
				var gameObject = new GameObject("Coroutiner");
				_instance = gameObject.AddComponent<Coroutiner>();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Выполнение статических корутин через корутинер
	/// </summary>
	/// <param name="coroutine"></param>
	public static void RunCoroutine(IEnumerator coroutine)
	{
		instance.StartCoroutine(coroutine);
	}

	/// <summary>
	/// Остановка статических корутин через корутинер
	/// </summary>
	/// <param name="coroutine"></param>
	public static void HaltCoroutine(IEnumerator coroutine)
	{
		if (coroutine != null)
		{
			instance.StopCoroutine(coroutine);
		}
	}

	/// <summary>
	/// Выгрузить неиспользуемые ресурсы
	/// Статический и блокирующий вызов.
	/// </summary>
	public static void UnloadUnusedAssets()
	{
		// The flag stops overlapping unload requests. A call made while an unload is running is
		// dropped, not queued.
		if (isUnloadingAssets)
		{
			return;
		}
		isUnloadingAssets = true;
		RunCoroutine(UnloadUnusedAssetsCoroutine());
	}

	/// <summary>
	/// Корутина, для выгрузки неиспользуемых ресурсов
	/// </summary>
	private static IEnumerator UnloadUnusedAssetsCoroutine()
	{
		// The unload runs asynchronously. The flag is reset only once the operation reports done.
		var unloadOperation = Resources.UnloadUnusedAssets();
		while (!unloadOperation.isDone)
		{
			yield return null;
		}
		// If the host object is destroyed before this point, the flag stays true and later unloads
		// are skipped.
		isUnloadingAssets = false;
	}

	/// <summary>
	/// Корутина с задержкой по таймеру
	/// </summary>
	/// <param name="delay"></param>
	/// <param name="action"></param>
	public static void InvokeDelayed(float delay, Action action)
	{
		instance.StartCoroutine(InvokeDelayedCoroutine(delay, action));
	}

	/// <summary>
	/// Вспомогательная корутина для InvokeDelayed
	/// </summary>
	/// <param name="delay"></param>
	/// <param name="action"></param>
	/// <returns></returns>
	private static IEnumerator InvokeDelayedCoroutine(float delay, Action action)
	{
		// The delay is in scaled time, so with Time.timeScale at zero the action never fires.
		yield return new WaitForSeconds(delay);
		action.InvokeIfNotNull();
	}


}
