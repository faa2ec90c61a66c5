/*
 * Turns Vuforia tracking changes for its own target into showing or hiding the child renderers,
 * colliders and canvases. It also calls into SyviRaModelBehaviour and fires the Found and Lost
 * delegates. Start registers with the TrackableBehaviour on the same GameObject and wires Found
 * and Lost to the scene's CameraAutofocus, so tracking pauses its periodic refocus. DETECTED,
 * TRACKED or EXTENDED_TRACKED counts as found, and a move from one of those to NO_POSE counts as
 * lost. Both are ignored while isNeedGranted is true, but every other change hides the children
 * and fires Lost regardless.
 */
using Vuforia;
using UnityEngine;

/// <summary>
/// A custom handler that implements the ITrackableEventHandler interface.
/// </summary>
public class SyviraTrackableEventHandler : MonoBehaviour,
                                                    ITrackableEventHandler
{
    #region PRIVATE_MEMBER_VARIABLES

    /// <summary>
    /// Null when the GameObject has no TrackableBehaviour, in which case no status changes reach
    /// this handler.
    /// </summary>
    protected TrackableBehaviour mTrackableBehaviour;
    /// <summary>
    /// Together with the next field, holds the latest transition and is overwritten on every call.
    /// </summary>
    protected TrackableBehaviour.Status m_PreviousStatus;
    protected TrackableBehaviour.Status m_NewStatus;

    #endregion // PRIVATE_MEMBER_VARIABLES


    public delegate void DelegateTrackingFound();

    public delegate void DelegateTrackingLost();
    /// <summary>
    /// Multicast delegates filled in Start; both stay null when no CameraAutofocus exists, which is
    /// why they are invoked with ?.
    /// </summary>
    public DelegateTrackingFound Found;
    public DelegateTrackingLost Lost;
    public bool isCreateModel;
    #region UNTIY_MONOBEHAVIOUR_METHODS

    protected virtual void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
        // Uses the first CameraAutofocus found in the scene.
        var cameraAutofocus = (CameraAutofocus)FindObjectOfType(typeof(CameraAutofocus));
        if (cameraAutofocus)
        {
            Found += cameraAutofocus.FoundTargget;
            Lost += cameraAutofocus.LostTargget;
        }
    }

    /// <summary>
    /// Unregisters so Vuforia stops calling a destroyed handler.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.UnregisterTrackableEventHandler(this);
        }
    }

    #endregion // UNTIY_MONOBEHAVIOUR_METHODS

    #region PUBLIC_METHODS

    /// <summary>
    /// Implementation of the ITrackableEventHandler function called when the
    /// tracking state changes.
    /// </summary>
    public void OnTrackableStateChanged(
        TrackableBehaviour.Status previousStatus,
        TrackableBehaviour.Status newStatus)
    {
        m_PreviousStatus = previousStatus;
        m_NewStatus = newStatus;

        // For example, NO_POSE to TRACKED and TRACKED to EXTENDED_TRACKED both land here.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found" + newStatus);
            // SyviRaModelBehaviour.Instance must already exist when any status change arrives.
            // While locked, found handling is skipped, so children keep their current rendering
            // state.
            if (!SyviRaModelBehaviour.Instance.isNeedGranted)
            {
                SyviRaModelBehaviour.Instance.OnFoundTarget(this);
                // Children are shown before Found fires, so CameraAutofocus learns of the target
                // after it is visible.
                OnTrackingFound();
                Found?.Invoke();
            }
        }
        else if ((previousStatus == TrackableBehaviour.Status.DETECTED ||
                  previousStatus == TrackableBehaviour.Status.TRACKED ||
                  previousStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) &&
                 newStatus == TrackableBehaviour.Status.NO_POSE)
        {
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");

            if (!SyviRaModelBehaviour.Instance.isNeedGranted)
            {
                // Resets the animation state and shows the effect before the children are hidden.
                SyviRaModelBehaviour.Instance.OnLostTarget(this);
                OnTrackingLost();
                Lost?.Invoke();
            }
        }
        else
        {
            // Unlike the lost branch, this skips isNeedGranted and OnLostTarget, so children hide
            // and CameraAutofocus is told lost without resetting the animation state.
            OnTrackingLost();
            Lost?.Invoke();
        }
    }

    #endregion // PUBLIC_METHODS

    #region PROTECTED_METHODS

    protected virtual void OnTrackingFound()
    {
        // Passing true includes inactive children, so components under disabled objects are
        // toggled too.
        var rendererComponents = GetComponentsInChildren<Renderer>(true);
        var colliderComponents = GetComponentsInChildren<Collider>(true);
        var canvasComponents = GetComponentsInChildren<Canvas>(true);

        // Enable rendering:
        foreach (var component in rendererComponents)
            component.enabled = true;

        // Enable colliders:
        foreach (var component in colliderComponents)
            component.enabled = true;

        // Enable canvas':
        foreach (var component in canvasComponents)
            component.enabled = true;
    }

    protected virtual void OnTrackingLost()
    {
          // Mirrors OnTrackingFound over the same three component sets, again including inactive
          // children.
          var rendererComponents = GetComponentsInChildren<Renderer>(true);
        var colliderComponents = GetComponentsInChildren<Collider>(true);
        var canvasComponents = GetComponentsInChildren<Canvas>(true);

        // Disable rendering:
        foreach (var component in rendererComponents)
            component.enabled = false;

        // Disable colliders:
        foreach (var component in colliderComponents)
            component.enabled = false;

        // Disable canvas':
        foreach (var component in canvasComponents)
            component.enabled = false;
    }

    #endregion // PROTECTED_METHODS
}
