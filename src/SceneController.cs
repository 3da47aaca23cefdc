/*
 * Persistent scene loader. A duplicate instance is destroyed, and the surviving one moves to the
 * next scene in build order one second after it starts. Loads by index are bounds-checked, but
 * loads by name are not. LoadSceneNetworked goes through Netcode's scene manager so connected
 * clients load the scene too.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class SceneController : MonoBehaviour
{
    public static SceneController Singleton { get; private set; }

    void Awake()
    {
        if (Singleton != null) 
        {
            Destroy(gameObject);
            return;
        }
        Singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        StartCoroutine(WaitOneSecond());
    }

    public void NextScene()
    {
        // On the last scene in the build list, for example index 4 of 5, nothing loads.
        if (SceneManager.GetActiveScene().buildIndex + 1 < SceneManager.sceneCountInBuildSettings) 
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }

    IEnumerator WaitOneSecond()
    {
        yield return new WaitForSeconds(1);
        NextScene();
    }

    public void LoadScene(int index)
    {
        if (index >= 0 && index < SceneManager.sceneCountInBuildSettings) 
        {
            SceneManager.LoadScene(index);
        }
    }

    public void LoadScene(string name)
    {
        SceneManager.LoadScene(name);
    }

    public void LoadSceneNetworked(string name)
    {
        NetworkManager.Singleton.SceneManager.LoadScene(name, LoadSceneMode.Single);
    }
}
