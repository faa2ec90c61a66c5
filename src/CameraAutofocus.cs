/*
 * Keeps the Vuforia camera focused. While no target is tracked, it fires a one-shot autofocus
 * every two seconds, and any touch that ends while no UI object is selected also fires one. Each
 * trigger coroutine switches to trigger-auto focus, waits one second, then tries continuous
 * autofocus and falls back to normal mode. The tracking handler calls FoundTargget and
 * LostTargget, which flip isTargetFound and so pause or resume the periodic refocus. Awake
 * subscribes OnStarted to the VuforiaBehaviour start event and OnDestroy removes it.
 */
using System.Collections;
using Vuforia;
using UnityEngine;

public class CameraAutofocus : MonoBehaviour
{

    public bool autoFocusEnabled = true;
    /// <summary>
    /// Gates the periodic refocus in Update and is changed only by FoundTargget and LostTargget, so
    /// repeated calls in the same state do nothing.
    /// </summary>
    private bool isTargetFound;
    /// <summary>
    /// Seconds accumulated while no target is seen; it is reset on every state change and after
    /// every periodic trigger.
    /// </summary>
    private float myTime;

    public void FoundTargget()
    {
        if (!isTargetFound)
        {
            isTargetFound = true;
            myTime = 0;
            // Stops pending trigger coroutines so none of them switches the focus mode after
            // OnStarted sets continuous focus.
            StopAllCoroutines();
            OnStarted();
        }
       
    }
    public void LostTargget()
    {
        if (isTargetFound)
        {                              
            isTargetFound = false;
            // Restarting the count means the first refocus after a loss comes a full two seconds
            // later.
            myTime = 0;
        }

    }
    private void Update()
    {
        if (!isTargetFound)
        {
            myTime += Time.deltaTime;
            // At 60 fps this fires after about 120 frames, and any time beyond 2 seconds is
            // dropped by resetting to 0.
            if (myTime>=2)
            {
                myTime = 0;
                StartCoroutine(TriggerAutoFocusAndEnableContinuousFocusIfSet());
            }


        }


        // Only the first touch is checked, on the frame it ends; the periodic path above ignores
        // autoFocusEnabled.
        if (autoFocusEnabled && Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                UnityEngine.EventSystems.EventSystem sys = UnityEngine.EventSystems.EventSystem.current;
                if (sys != null)
                {
                    // A tap while a UI object is selected does not refocus.
                    if (sys.currentSelectedGameObject == null)
                    {
                        StartCoroutine(TriggerAutoFocusAndEnableContinuousFocusIfSet());
                    }
                }
                else
                {
                    // Without an EventSystem, every ended touch triggers a refocus.
                    StartCoroutine(TriggerAutoFocusAndEnableContinuousFocusIfSet());
                }
            }
        }
    }
    public void TriggerCameraFocus()
    {
        StartCoroutine(TriggerAutoFocusAndEnableContinuousFocusIfSet());
    }
    IEnumerator TriggerAutoFocusAndEnableContinuousFocusIfSet()
    {
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
        // Gives the one-shot focus a second to settle before switching modes.
        yield return new WaitForSeconds(1f);
        // SetFocusMode returns false when the device refuses the mode, which leads to the
        // normal-mode fallback.
        if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
        {
            Debug.Log("FocusMode = FOCUS_MODE_CONTINUOUSAUTOßß failed");
            if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL))
            {
                Debug.Log("FocusMode = FOCUS_MODE_NORMAL failed");
            }
        }
    }
    void Awake()
    {
        var vuforiaBehaviour = (VuforiaBehaviour)FindObjectOfType(typeof(VuforiaBehaviour));
        if (vuforiaBehaviour)
        {
            // Applies continuous focus once Vuforia has started.
            vuforiaBehaviour.StartEvent += OnStarted;
        }
    }
    public void OnStarted()
    {
        if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
        {
            Debug.Log("FocusMode = FOCUS_MODE_CONTINUOUSAUTOßß failed");
            if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL))
            {
                Debug.Log("FocusMode = FOCUS_MODE_NORMAL failed");
            }
        }
    }
    void OnDestroy()
    {
        var vuforiaBehaviour = (VuforiaBehaviour)FindObjectOfType(typeof(VuforiaBehaviour));
        if (vuforiaBehaviour)
        {
            // Unsubscribes so the event no longer calls this destroyed component.
            vuforiaBehaviour.StartEvent -= OnStarted;
        }
    }

}
