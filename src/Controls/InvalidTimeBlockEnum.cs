/*
 * Result of TimePicker.SetSelectStartTime checking a requested period.
 */
namespace SydaTia.Controls
{
    public enum InvalidTimeBlockEnum
    {
        Valid,
        Occupied,
        BeforeNow
    }
}
