/*
 * Keeps the first instance alive across scene loads and destroys the object of any later copy.
 */
using UnityEngine;

//========================================================================
public class CGameSparkManager : MonoBehaviour
{
    private static CGameSparkManager instance = null;
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }
}
