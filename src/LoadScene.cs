/*
 * Loads build scene 1 asynchronously when this starts and fills an image bar with the progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class LoadScene : MonoBehaviour
{
    [SerializeField] Image _loadStick;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(LoadMainScene(1));
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator LoadMainScene(int sceneID)
    {
        AsyncOperation loader = SceneManager.LoadSceneAsync(sceneID);

        while (!loader.isDone)
        {
            // Async load progress stops at 0.9 until the scene activates, so dividing by 0.9 lets
            // the bar reach full.
            _loadStick.fillAmount = Mathf.Clamp01(loader.progress / 0.9f);
            yield return null;
        }
    }
}
