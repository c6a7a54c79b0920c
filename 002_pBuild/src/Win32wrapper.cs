using System;
using System.Windows;
using System.Windows.Interop;
using wf = System.Windows.Forms;

namespace pBuild
{
    /// <summary>
    /// Provides a WPF wrapper around an arbitrary <see cref="wf.IWin32Window"/> Windows Forms object.
    /// </summary>
    /// <seealso cref="WpfWin32WindowHelper.AsWin32(Window)"/>
    /// <seealso cref="WpfWin32WindowHelper.OwnerAsWin32(DependencyObject)"/>
    public sealed class Win32Wrapper : wf.IWin32Window, System.Windows.Interop.IWin32Window
    {
        #region Declarations

        /// <summary>
        /// The handle is read on every call, not stored once, so a window whose native handle is
        /// created or recreated after wrapping still reports its current one.
        /// </summary>
        private readonly Func<IntPtr> handleGetter;
        #endregion

        #region Constructors and Destructors
        ///<summary>
        ///Instantiates the <see cref="Win32Wrapper"/> object from the <see cref="System.Windows.Window"/> object.
        ///</summary>
        ///<param name="window">The window to get the handle from.</param>
        ///<remarks>
        ///This method requires <paramref name="window"/> to not be dispatched from another thread.
        ///</remarks>
        ///<exception cref="ArgumentNullException">window is null.</exception>
        ///
        public Win32Wrapper(Window window)
        {
            if (window == null) throw new ArgumentNullException("window");
            // WindowInteropHelper gives IntPtr.Zero as the handle until the window's native handle
            // exists, so a wrapper made early returns zero until then.
            WindowInteropHelper interop = new WindowInteropHelper(window);
            handleGetter = () => interop.Handle;
        }

        ///<summary>
        ///Instantiates the <see cref="Win32Wrapper"/> object from the <see cref="wf.Control"/> object.
        ///</summary>
        ///<param name="control">The control to get the handle from.</param>
        ///<exception cref="ArgumentNullException">control is null.</exception>
        ///<remarks>
        ///This method requires <paramref name="control"/> to not be dispatched from another thread.
        ///</remarks>
        public Win32Wrapper(wf.Control control)
        {
            if (control == null) throw new ArgumentNullException("control");
            // Control.Handle creates the native handle on first access if it does not exist yet,
            // so reading it can have that side effect.
            handleGetter = () => control.Handle;
        }

        #endregion

        #region Interface Implementations
        /// <summary>
        /// Both Handle properties are explicit interface members with the same getter, so one
        /// wrapper can serve as a Windows Forms owner or a WPF interop owner.
        /// </summary>
        IntPtr wf.IWin32Window.Handle
        {
            get
            {
                return handleGetter();
            }
        }

        IntPtr System.Windows.Interop.IWin32Window.Handle
        {
            get
            {
                return handleGetter();
            }
        }
        #endregion
    }
}
