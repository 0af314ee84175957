namespace QuickBreeding
{
    internal static class Ownership
    {
        /// <summary>
        /// Takes ownership of the object if needed; true when this client owns it afterwards.
        /// </summary>
        internal static bool Claim(ZNetView view)
        {
            if (view == null || !view.IsValid())
            {
                return false;
            }
            if (!view.IsOwner())
            {
                // IsOwner is read again rather than assumed true after claiming.
                view.ClaimOwnership();
            }
            return view.IsOwner();
        }
    }
}
