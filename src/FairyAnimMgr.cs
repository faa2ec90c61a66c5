/*
 * Drives a fairy model's Animator bools and one-shot audio. SyviRaModelBehaviour calls
 * StartPlayAnim when a target appears and StopAnim when it is lost, while keys M, N, B and C set
 * the same bools or stop the sound. BackFinish hands the end of the sequence back to
 * SyviRaModelBehaviour.Instance.
 */
using UnityEngine;
public class FairyAnimMgr : MonoBehaviour
{

    public Animator animCondition;
    public AudioClip[] audioClips;
    public AudioSource ausource;
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            animCondition.SetBool("ToShow",true);
        }
        if (Input.GetKeyDown(KeyCode.N))
        {
            animCondition.SetBool("ResetToIdle", true);
        }
        if (Input.GetKeyDown(KeyCode.B))
        {
            animCondition.SetBool("FlyAway", true);
        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            StopAllShoot();
        }

    }

    private void StartPouring()
    {
        // Plays clip 1, so audioClips needs at least two entries.
        PlayOneShoot(1);
    }

    private void StopPouring()
    {
        animCondition.SetBool("FlyAway", true);
    }
    private void BackFinish()
    {
        // Resets the shared state machine to ReadyOrFinish.
        SyviRaModelBehaviour.Instance.StopPouring();
    }
    public void StartPlayAnim()
    {
        animCondition.SetBool("ToShow", true);
        PlayOneShoot(0);
    }
    public void StopAnim()
    {
        StopAllShoot();
        animCondition.SetBool("ResetToIdle", true);
    }
    void PlayOneShoot(int index)
    {
        // Overlapping one-shots are allowed; Stop on the same source halts all of them.
        ausource.PlayOneShot(audioClips[index]);
    }
    void StopAllShoot()
    {
        ausource.Stop();
    }
}
