namespace ToolControlGUI.Shared
{
    /// <summary>
    /// A standard layout window for displaying CONTENT_T
    /// </summary>
    /// <remarks>The idea of this type is that none of the framework
    /// is instantiated.  Everything is wired together when
    /// this window is constructed.  This window could be
    /// a window or a page or a flyout, but that shouldn't matter
    /// as far as the windows rquesting the overlay or the
    /// content is concerned</remarks>
    public interface IStandardOverlay<T_CONTENT> where T_CONTENT : class
    {
        //with testing, it might be nice for the creator of the window
        //to be able to get at the properties of the window
        //even thought they ultimately don't need to
        T_CONTENT ContentVM { get;}
        /// <summary>
        /// True when the overlay should span the full screen width.
        /// </summary>
        bool IsHorizontallyMaximized { get; }

        /// <summary>
        /// Text that will show at the top of the screen with the current
        /// test plan info in it
        /// </summary>
        /// <remarks>Normally this is only visible if we happen to be testing, along with any active plans</remarks>
        string TestInfo { get;}
        /// <summary>
        /// Controls whether TestInfo is shown at all, independent of its text.
        /// </summary>
        bool DisplayTestInfo { get; }
    }
}
