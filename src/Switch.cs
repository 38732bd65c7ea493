/*
 * Switch toggled by the hand hovering it. The primary button flips the state, and a non-bistable
 * switch falls back to off when hover ends or the button is released. SetState tilts the body 15
 * degrees either way, tints its renderer and raises onStateChange. Start applies defaultState,
 * which also raises the event.
 */
using UnityEngine;

[RequireComponent(typeof(CHoverable))]
public class Switch : MonoBehaviour
{
    public bool defaultState;
    public Transform switchBody;
    public bool bistable = true;

    private CHoverable hoverable;
    private bool _state;

    // Delegat i event do notyfikacji zmiany stanu przełącznika
    public delegate void SwitchStateChangeDelegate(bool state);
    public event SwitchStateChangeDelegate onStateChange;

    public bool state
    {
        get { return _state; }
    }

    private void Start()
    {
        hoverable = GetComponent<CHoverable>();
        SetState(defaultState);
    }

    private void Update()
    {
        // Przełącz stan po naciśnięciu przycisku na najechanym przełączniku
        if (hoverable.hoveredBy != null && hoverable.hoveredBy.input.PrimaryButtonDown())
        {
            SetState(!_state);
        }

        // Przełącznik monostabilny wraca do stanu wyłączonego
        if (!bistable)
        {
            // This runs every frame while nothing hovers, so onStateChange fires with false on
            // each of those frames.
            if (hoverable.hoveredBy == null || hoverable.hoveredBy.input.PrimaryButtonUp())
            {
                SetState(false);
            }
        }
    }

    // Ustawia stan oraz wygląd przełącznika
    public void SetState(bool state)
    {
        _state = state;

        if (switchBody != null)
        {
            switchBody.localRotation = Quaternion.Euler(0.0f, 0.0f, state ? 15.0f : -15.0f);

            Renderer rend = switchBody.GetComponentInChildren<Renderer>();
            if (rend)
            {
                // Renderer.material gives this switch its own material copy, so tinting does not
                // affect other objects.
                rend.material.color = state ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1.0f);
            }
        }

        // The event fires even when the state does not change.
        onStateChange?.Invoke(state);
    }
}
