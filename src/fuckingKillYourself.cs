/*
 * On wake, prints the active scene's build index and destroys its own game object unless that
 * index is 2 or 3.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class fuckingKillYourself : MonoBehaviour
{

    // Use this for initialization
    void Awake ()
    {
        print(SceneManager.GetActiveScene().buildIndex);
        if (SceneManager.GetActiveScene().buildIndex != 3)
            if (SceneManager.GetActiveScene().buildIndex != 2)
            {
                print("ran");
                Destroy(gameObject);
            }	
	}

}
