/*
 * Presents a slider for choosing a scroll sensitivity between SLIDER_MIN and SLIDER_MAX, and
 * re-broadcasts each slider change through scrollSensitivitySetSignal. Start subscribes to the
 * slider's change signal and OnDestroy removes that listener. Set passes its value through
 * CoreUtil.Clamp before handing it and the bounds to the slider.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScrollSensitivityControl : MonoBehaviour
{
    private const int SLIDER_MIN = 1;
    private const int SLIDER_MAX = 120;

    [SerializeField]
    private SelectableSliderHelper slider = null;

    public LansaLix.Signal<int> scrollSensitivitySetSignal { get; } = new LansaLix.Signal<int>();

    private void Start()
    {
        slider.ValueChangedSignal.AddListener(HandleSliderValueSet);
    }

    private void OnDestroy()
    {
        slider.ValueChangedSignal.RemoveListener(HandleSliderValueSet);
    }

    public void Set(int scrollSensitivity)
    {
        scrollSensitivity = CoreUtil.Clamp(scrollSensitivity, SLIDER_MIN, SLIDER_MAX);
        slider.Set(scrollSensitivity, SLIDER_MIN, SLIDER_MAX);
    }

    public bool ApplyScreenInput(LansaLix.CoreInputControlMapping mapping, LansaLix.IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Reports true only when the slider itself handled the input.
        if (slider.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        return false;
    }

    private void HandleSliderValueSet(int value)
    {
        DispatchSignal();
    }

    private void DispatchSignal()
    {
        // Sends the slider's current Value rather than the argument passed to the handler.
        scrollSensitivitySetSignal.Dispatch(slider.Value);
    }
}
