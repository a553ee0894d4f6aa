using System;

namespace Welrotra.API.Interfaces
{
    /// <summary>
    /// Defines the contract for session management, including tracking session activity,
    /// idle detection, and refresh logic.
    /// </summary>
    public interface ISessionManager
    {
        /// <summary>
        /// Gets a value indicating whether a session is currently active.
        /// </summary>
        bool HasActiveSession { get; }

        /// <summary>
        /// Gets the time remaining until session expiration, or null if no active session.
        /// </summary>
        TimeSpan? TimeUntilExpiration { get; }

        /// <summary>
        /// Records that a request was made (updates last activity timestamp).
        /// </summary>
        void RecordActivity();

        /// <summary>
        /// Determines if the session needs a refresh based on elapsed time.
        /// </summary>
        /// <returns>True if refresh is needed, false otherwise.</returns>
        bool NeedsRefresh();

        /// <summary>
        /// Invalidates the current session (marks it as needing re-authentication).
        /// </summary>
        void InvalidateSession();

        /// <summary>
        /// Starts a new session, recording the initial authentication time.
        /// </summary>
        void StartSession();
    }
}
