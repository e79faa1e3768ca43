using System;

namespace SelviTor.Utility
{

    /// <summary>
    /// Builders are IDisposable and should be disposed, for example with using. ContentEquals
    /// compares against an O.
    /// </summary>
    public interface IBuilder<O> : IDisposable
    {
        /// <summary>
        /// Should be zero when the builder is in it's default (empty) state. Anything else is dependent on the builder
        /// itself.
        /// </summary>
        /// <returns>The hash code based upon the items added to the builder.</returns>
        int ContentHashCode();

        /// <summary>
        /// Check if the contents of the builder is the same as another instance. Should return TRUE if both are in
        /// default states.
        /// </summary>
        /// <param name="i"></param>
        /// <returns>True, if it's the same as the given builder.</returns>
        bool ContentEquals(O i);
    }
}
