/*
 * On Awake, only logs that the remote server is disabled; the port and NAT punch fields are
 * unread.
 */
using System;
using System.Net.Sockets;
using UnityEngine;

namespace FlyingWormConsole3
{
	public class ConsoleProRemoteServer : MonoBehaviour
	{
		public int port = 51000;
		public bool useNATPunch = false;

		public void Awake()
		{
			Debug.Log("Console Pro Remote Server is disabled in release mode, please use a Development build or define DEBUG to use it");
		}
	}
}
