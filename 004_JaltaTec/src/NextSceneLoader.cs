/*
 * Loads the scene whose build index follows the active one; the flag makes later calls on the same
 * instance do nothing, because it is never reset.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NextSceneLoader : MonoBehaviour
{
    private bool isLoading;
    
    public void LoadNextScene()
    {
        if (isLoading)
            return;
        
        isLoading = true;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
