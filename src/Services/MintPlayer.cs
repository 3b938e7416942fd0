using System;

namespace EvvoDex.Services
{
    // stand-in for the analytics player: no analytics; a checker runs its pass or fail command at once
    public class MintPlayer
    {
        public MintPlayer(string key)
        {
        }

        /// <summary>
        /// check runs at once on the caller's thread. A null command is skipped, and check itself
        /// must be non-null.
        /// </summary>
        public void AddChecker(Func<bool> check, Action passCommand = null, Action failCommand = null)
        {
            if (check())
            {
                passCommand?.Invoke();
            }
            else
            {
                failCommand?.Invoke();
            }
        }
    }
}
