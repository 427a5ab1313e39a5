/*
 * Keeps a MonoBehaviour reference in Controller; all three Unity callbacks are empty.
 */
using UnityEngine;

public class DebugSessionController : MonoBehaviour
{
  public MonoBehaviour Controller;

  void Awake()
  {
  }

  void Start()
  {
  }

  void Update()
  {
  }
}
