/*
 * Tracks one idle-based session under a single lock. StartSession or RecordActivity stamps the
 * last-activity time, and each query measures the time elapsed since that stamp against the
 * timeout. NeedsRefresh compares the remaining time with the refresh window, and InvalidateSession
 * clears both stamps to return to the no-session state.
 */
using System;
using System.Threading;
using Welrotra.API.Interfaces;

namespace Welrotra.API.Authentication
{
    /// <summary>
    /// Thread-safe session manager that tracks session activity and determines
    /// when session refresh is needed.
    /// </summary>
    public sealed class SessionManager : ISessionManager
    {
        /// <summary>
        /// Single monitor guarding both timestamps; every member takes it, so callers never see one
        /// stamp updated without the other.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Null means no session; expiry is measured from this stamp, so each recorded activity
        /// pushes expiration forward.
        /// </summary>
        private DateTimeOffset? _lastActivity;
        private DateTimeOffset? _sessionStart;
        private readonly TimeSpan _sessionTimeout;
        private readonly TimeSpan _refreshWindow;

        /// <summary>
        /// Default session timeout (15 minutes).
        /// </summary>
        public static readonly TimeSpan DefaultSessionTimeout = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Default refresh window (2 minutes before expiration).
        /// </summary>
        public static readonly TimeSpan DefaultRefreshWindow = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Creates a new session manager with default timeout values.
        /// </summary>
        /// <param name="sessionTimeout">Session timeout duration. Defaults to 15 minutes.</param>
        /// <param name="refreshWindow">Time before expiration to consider refresh needed. Defaults to 2 minutes.</param>
        public SessionManager(TimeSpan? sessionTimeout = null, TimeSpan? refreshWindow = null)
        {
            // Null arguments fall back to the defaults. If the window is at least the timeout,
            // NeedsRefresh is true right after any activity.
            _sessionTimeout = sessionTimeout ?? DefaultSessionTimeout;
            _refreshWindow = refreshWindow ?? DefaultRefreshWindow;
        }

        /// <inheritdoc />
        public bool HasActiveSession
        {
            get
            {
                lock (_lock)
                {
                    if (!_lastActivity.HasValue)
                    {
                        return false;
                    }
                    // Strict comparison: at exactly the timeout since the last activity, the
                    // session already counts as inactive.
                    return (DateTimeOffset.UtcNow - _lastActivity.Value) < _sessionTimeout;
                }
            }
        }

        /// <inheritdoc />
        public TimeSpan? TimeUntilExpiration
        {
            get
            {
                lock (_lock)
                {
                    if (!_lastActivity.HasValue)
                    {
                        return null;
                    }
                    var timeSinceActivity = DateTimeOffset.UtcNow - _lastActivity.Value;
                    var remaining = _sessionTimeout - timeSinceActivity;
                    // Clamped so an expired session reports zero instead of a negative span; with
                    // 15 minutes and 16 elapsed, -1 minute becomes zero.
                    return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
                }
            }
        }

        /// <inheritdoc />
        public void RecordActivity()
        {
            lock (_lock)
            {
                _lastActivity = DateTimeOffset.UtcNow;
                // Activity recorded without StartSession also sets the start; later activity
                // leaves the start untouched.
                if (_sessionStart == null)
                {
                    _sessionStart = _lastActivity;
                }
            }
        }

        /// <inheritdoc />
        public bool NeedsRefresh()
        {
            lock (_lock)
            {
                if (!_lastActivity.HasValue)
                {
                    return true; // No session, needs authentication
                }
                
                // Reading the property re-enters _lock on the same thread, which Monitor allows.
                var timeUntilExpiration = TimeUntilExpiration;
                if (timeUntilExpiration.HasValue)
                {
                    // With defaults, 13 minutes idle leaves 2 minutes, so this is true; 12 minutes
                    // idle leaves 3, so false.
                    return timeUntilExpiration.Value <= _refreshWindow;
                }
                return true;
            }
        }

        /// <inheritdoc />
        public void InvalidateSession()
        {
            lock (_lock)
            {
                _lastActivity = null;
                _sessionStart = null;
            }
        }

        /// <inheritdoc />
        public void StartSession()
        {
            lock (_lock)
            {
                _sessionStart = DateTimeOffset.UtcNow;
                // Both stamps get the same instant; unlike RecordActivity, this also resets the
                // start of an existing session.
                _lastActivity = _sessionStart;
            }
        }
    }
}
