namespace SydaTia.Controls
{
    /// <summary>
    /// A page of the main window. The window calls Init on the page it shows.
    /// </summary>
    public interface IControlBase
    {
        void Init();
    }
}
