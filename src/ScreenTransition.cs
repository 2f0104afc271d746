using System;
using UnityEngine;

/// <summary>
/// Generic screen transition for a full-screen effect, such as a fade.
/// </summary>
public abstract class ScreenTransition : MonoBehaviour
{
    /// <summary>
    /// Indicates whether the transition should be active.
    /// </summary>
    /// <remarks>
    /// If <see cref="false"/> but <see cref="Active"/> is currently true, this will trigger the transition.
    /// If <see cref="true"/> but <see cref="Active"/> is currently false, this will trigger the transition.
    /// </remarks>
    public bool Active { get; protected set; }

    /// <summary>
    /// Set whether the transition should play (immidiate or not).
    /// This is source view agnostic and shouldn't toggle the underlying gameobject necessarily.
    /// </summary>
    /// <param name="setActive">Whether to activate or deactivate the transition.</param>
    /// <param name="owner">The game object that owns the transition configuration</param>
    /// <param name="updateCallback">Called when the logical part of the transition is complete and the view data changes. See <seealso cref="TransitionToActive"/>.</param>
    /// <param name="finishedCallback">Called when the transition is complete and the effect (including visual transition) is finished. See <seealso cref="TransitionToActive"/>.</param>
    /// <remarks>
    /// If <see cref="false"/> but <see cref="Active"/> is currently true, this will trigger the transition.
    /// If <see cref="true"/> but <see cref="Active"/> is currently false, this will trigger the transition.
    /// </remarks>
    public virtual void SetActive(bool setActive, GameObject owner = null, Action updateCallback = null, Action finishedCallback = null)
    {
        // Only a change of state starts a transition; asking for the current state again just
        // reassigns Active.
        if (Active != setActive)
        {
            TransitionToActive(setActive, owner, updateCallback, finishedCallback);
        }

        // Active is set after TransitionToActive returns, so an override still sees the previous
        // state in Active while it runs.
        Active = setActive;
    }

    /// <summary>
    /// Transitions the given from the current state to the defined state.
    /// </summary>
    /// <param name="setActive">Whether to activate or deactivate the transition.</param>
    /// <param name="owner">The game object that owns the transition configuration.</param>
    /// <param name="callback">Called when the logical part of the transition is complete and the view data changes.</param>
    /// <param name="finishedCallback">Called when the full transition is complete and the effect (including visual transition) is finished.</param>
    /// <remarks>
    /// <see cref="callback"/> is to allow for reference transitions and should be called as soon as the fade is complete and the underlying visual data changes.
    /// For example, this would be when the screen is completely black and the scene is prepared to load.
    /// <see cref="finishedCallback"/> is to indicate the full transitions are complete.
    /// For example, when the transition is finished and the screen is displaying the loaded content.
    /// </remarks>
    public virtual void TransitionToActive(bool setActive, GameObject owner, Action callback, Action finishedCallback)
    {
        // owner defaults to null in SetActive, hence the guard. The owner and this object are both
        // switched to the requested state.
        owner.OrNull()?.SetActive(setActive);
        gameObject.OrNull()?.SetActive(setActive);
    }
}
