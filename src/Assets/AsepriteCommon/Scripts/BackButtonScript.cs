/*
 * Quits the application in the frame the Escape key is released.
 */
using UnityEngine;

public class BackButtonScript : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
