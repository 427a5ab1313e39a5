/*
 * Asset that holds the remote, mocked and local avatar prefabs; it can be created from the Net
 * create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AvatarsPrefabsConfig", menuName = "Net/CreateAvatarsPrefabsConfig")]
public class AvatarsPrefabs : ScriptableObject
{
    public GameObject remoteAvatarPrefab;
    public GameObject mockedAvatarPrefab;
    public GameObject localAvatarPrefab;
}
