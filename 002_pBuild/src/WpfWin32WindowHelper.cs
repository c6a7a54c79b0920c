using System.Windows;
using System.Windows.Media;

namespace pBuild
{
    /// <summary>
    /// Static class that provides extension methods to assist in converting WPF object references to 
    /// <see cref="Win32Wrapper"/> objects.
    /// </summary>
    public static class WpfWin32WindowHelper
    {
        #region Public Methods and Operators

        ///<summary>
        ///Instantiates an instance of the <see cref="Win32Wrapper"/> class.
        ///</summary>
        ///<param name="window">Instance of the <see cref="Window"/> to be wrapped. This
        ///value must not be null.</param>
        ///<returns>
        /// <see cref="Win32Wrapper"/> object that contains an <see cref="IWin32Window"/> created from <paramref name="window"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="window"/> is <c>null</c>.
        /// </exception>
        public static Win32Wrapper AsWin32(this Window window)
        {
            return new Win32Wrapper(window);
        }

        ///<summary>
        ///From a given <see cref="DependencyObject"/> within the WPF visual tree, finds the first parent
        /// object of the given type. Searching begins at <paramref name="startObject"/>.
        ///</summary>
        ///<typeparam name="T">The type of <see cref="DependencyObject"/> to search for.</typeparam>
        ///<param name="startObject">The "child" <see cref="DependencyObject"/> start the search.</param>
        ///<returns>From a given <see cref="DependencyObject"/> within the WPF visual tree, returns the first parent
        ///object of the given type. Searching begins at <paramref name="startObject"/>.</returns>
        ///<remarks>
        ///This method will return <c>null</c> if no <see cref="DependencyObject"/> of the given type 
        ///is found.
        ///</remarks>
        public static T GetDependencyObjectFromVisualTree<T>(DependencyObject startObject)
            where T : class
        {
            // The search includes startObject itself, so a Window passed in is returned as is. A
            // null start returns null, with no exception.
            for (var parent = startObject; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                var ret = parent as T;
                if (ret != null) return ret;
            }

            return null;
        }

        ///<summary>
        ///From a given <see cref="DependencyObject"/> within the WPF visual tree, returns a <see cref="Win32Wrapper"/> 
        ///object of its parent <see cref="Window"/>.
        ///</summary>
        ///<param name="startObject">the <see cref="DependencyObject"/> to search up the visual tree for its parent <see cref="Window"/>.</param>
        ///<returns>
        ///<see cref="Win32Wrapper"/> object of the parent <see cref="Window"/>. Returns <c>null</c> if <paramref name="startObject"/> does 
        ///not have a parent <see cref="Window"/> within the visual tree.
        ///</returns>
        public static Win32Wrapper OwnerAsWin32(this DependencyObject startObject)
        {
            Window owner = GetDependencyObjectFromVisualTree<Window>(startObject);
            // A null result here means there is no owner window, and callers must handle it; this
            // case does not throw.
            if (owner == null) return null;
            return new Win32Wrapper(owner);
        }
        #endregion
    }
}
