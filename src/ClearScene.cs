using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Class ClearScene. An empty scene that loads another scene after a single frame. The purpose of
/// having a blank scene is to force the editor to clean up objects in a PlayMode scene before loading
/// another scene. Especially if that scene is the LoadingScene, which can be incredibly heavy.
/// This tool allows editor users to close out a game without setting the memory on fire.
/// </summary>
public class ClearScene : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        //do the cleanups
        ReusablePrefabContainer.ClearStatic();
        // Static caches are cleared before the next scene loads, so nothing keeps objects from the
        // old scene alive.
        BottomMenuButton.ClearStatic();
		// Singletons are destroyed too, so the loading scene creates them again.
		SingletonManager.DestroyAllSingletons();
		
        //load next scene
        SceneManager.LoadScene("LoadingScene");
        
        //GC
        System.GC.Collect();
    }
}
