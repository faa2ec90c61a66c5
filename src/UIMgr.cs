/*
 * Switches between two views. BtnBox(0) shows backgrounds 0 and 2 with target 0, and BtnBox(1)
 * shows backgrounds 1 and 3 with target 1.
 */
using UnityEngine;
using UnityEngine.UI;
public class UIMgr : MonoBehaviour
{
    public GameObject[] bgGos;
    public GameObject[] targetObjs;
    // Start is called before the first frame update
    void Start()
    {
        // Target 0 is hidden after a 0.1-second delay rather than in the same frame.
        Invoke("HideTarget",0.1f);
    }

    private void HideTarget()
    {
        targetObjs[0].SetActive(false);
    }
    /// <summary>
    /// Any other index hides all four backgrounds and both targets.
    /// </summary>
    public void BtnBox(int index)
    {
        bgGos[0].SetActive(index == 0);
        bgGos[1].SetActive(index == 1);
        bgGos[2].SetActive(index == 0);
        bgGos[3].SetActive(index == 1);
        targetObjs[0].SetActive(index == 0);
        targetObjs[1].SetActive(index == 1);
    }
}
