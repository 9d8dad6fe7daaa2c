/*
 * Waits one second after the object awakes, then loads the scene at build index 1 from a coroutine
 * started in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;

public class InitialSceneManager : MonoBehaviour
{
    void Awake()
    {
        StartCoroutine(StartSceneThread());
    }

    private IEnumerator StartSceneThread()
    {

        yield return new WaitForSeconds(1);

        // transition to the next screen

        SceneManager.LoadScene(1);

    }
}
