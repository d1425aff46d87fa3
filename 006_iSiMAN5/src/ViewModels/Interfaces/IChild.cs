/*
 * Gives a view model typed access to its parent, which must be a ViewModelBase.
 */
namespace iSiMAN5.ViewModels.Interfaces
{
    using iSiMAN5.ViewModels.Base;

    /// <summary>
    /// Used for binding in codes so that child can access to parent objects
    /// </summary>
    /// <remarks>!IMPORTANT! DO not override this interface, but create nested interface implementing the specific value(s) for the expected Parent</remarks>
    public interface IChild<TParent> where TParent : ViewModelBase
    {
        /// <summary>
        /// The interface only exposes a getter, so implementers decide how the parent is set.
        /// </summary>
        TParent Parent { get; }
    }
}
