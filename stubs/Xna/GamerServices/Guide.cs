// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GamerServices.Guide (headless; the store answers
// unpaid and no guide is shown; written from the game's calls).
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system guide: the store, sign-in and device selector screens. None is ever visible.
    /// </summary>
    public static class Guide
    {
        private static volatile bool s_SimulateTrialMode = true;

        /// <summary>Whether the game runs as a trial: true while SimulateTrialMode is true.</summary>
        public static bool IsTrialMode
        {
            get { return s_SimulateTrialMode; }
        }

        /// <summary>
        /// Makes the game run as a trial. True by default: this store answers unpaid, and only a test sets it false.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return s_SimulateTrialMode; }
            set { s_SimulateTrialMode = value; }
        }

        /// <summary>Whether a guide screen is showing; never.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Would open the store for the player; shows nothing and changes nothing.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>Would open the sign-in screen; shows nothing and changes nothing.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>Picks the storage device at once; the callback runs before this returns.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(new StorageDevice(), callback, state);
        }

        /// <summary>Picks the storage device for a player at once; the callback runs before this returns.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        /// <summary>Gives the device picked by BeginShowStorageDeviceSelector.</summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Result;
        }
    }

    /// <summary>
    /// An operation that is finished when it is begun (the Guide's and NetworkSession's Begin methods).
    /// </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        // Every operation is finished, so one signalled handle serves them all.
        private static readonly WaitHandle s_Done = new ManualResetEvent(true);
        private readonly object m_State;

        private CompletedAsyncResult(object result, object state)
        {
            Result = result;
            m_State = state;
        }

        /// <summary>What the End method gives.</summary>
        internal object Result { get; private set; }

        public object AsyncState
        {
            get { return m_State; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return s_Done; }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        /// <summary>Makes a finished operation and runs its callback.</summary>
        internal static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            CompletedAsyncResult done = new CompletedAsyncResult(result, state);
            if (callback != null)
            {
                callback(done);
            }
            return done;
        }
    }
}
