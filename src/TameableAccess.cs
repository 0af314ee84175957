using System.Reflection;
using HarmonyLib;

namespace QuickBreeding
{
    /// <summary>
    /// The game's fed timer, through its own members where they are public and AccessTools where
    /// they are not.
    /// </summary>
    internal static class TameableAccess
    {
        private static readonly MethodInfo ResetTimer = AccessTools.Method(typeof(Tameable), "ResetFeedingTimer");

        /// <summary>
        /// As eating does, so a hand-fed animal is no longer hungry.
        /// </summary>
        internal static void ResetFeedingTimer(Tameable tameable)
        {
            ResetTimer.Invoke(tameable, null);
        }

        /// <summary>
        /// Sets the last feeding back past m_fedDuration, so the game's IsHungry is true.
        /// </summary>
        internal static void MakeHungry(Tameable tameable)
        {
            ZNetView view = tameable == null ? null : tameable.GetComponent<ZNetView>();
            if (Ownership.Claim(view))
            {
                view.GetZDO().Set(ZDOVars.s_tameLastFeeding,
                    ZNet.instance.GetTime().AddSeconds(-tameable.m_fedDuration - 1f).Ticks);
            }
        }
    }
}
