using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// has to be on the same object as the event system
/// </summary>
public class PhysicalDragThreshold : MonoBehaviour
{
    /// <summary>
    /// Source : http://www.convertunits.com/from/inch/to/centimetre
    /// 1 Inch = 2.54 Centimetre
    /// </summary>
    const float inchToCm = 2.54f;

    [SerializeField]
    EventSystem eventSystem;
    [SerializeField]
    float dragThresholdCM = 0.5f;

    /// <summary>
    /// If no EventSystem is assigned, it is taken from this same object. The threshold is set once,
    /// so later screen changes are not picked up.
    /// </summary>
    void Start()
    {
        if (eventSystem == null)
        {
            eventSystem = GetComponent<EventSystem>();
        }
        SetDragThreshold();
    }

    /// <summary>
    /// Description:
    /// Set the drag threshold to a physical distance
    /// </summary>
    private void SetDragThreshold()
    {
        if (eventSystem != null)
        {
            // Converts centimetres to pixels using dots per inch. For example, 0.5 cm at 326 dpi
            // gives 0.5 × 326 / 2.54 ≈ 64 pixels. Screen.dpi can be 0 when it is unknown, and then
            // the threshold becomes 0.
            eventSystem.pixelDragThreshold = (int)(dragThresholdCM * Screen.dpi / inchToCm);
        }
    }
}
