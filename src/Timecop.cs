using System;

/// <summary>
/// A process-wide debug clock. Now and UtcNow read through it, and all state is static and shared.
/// </summary>
public static class Timecop
{
    /// <summary>
    /// UTC kind, so times derived from it convert correctly with ToLocalTime.
    /// </summary>
    static DateTime unixEpoch =  new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    static DateTime? activated = null;
    static DateTime? pinned = null;

    static bool frozen = false;

    /// <summary>
    /// Returns <tt>true</tt> if active, <tt>false</tt> otherwise.
    /// </summary>
    public static bool IsActive
    {
        get { return activated != null; }
    }

    /// <summary>
    /// Returns <tt>true</tt> if time is frozen, <tt>false</tt> otherwise.
    /// </summary>
    public static bool IsFrozen
    {
        get { return frozen; }
    }
	
	/// <summary>
	/// Returns local now time.
	/// </summary>
	public static DateTime Now
	{
		// The debug time is kept in UTC and converted to local time only here.
		get { return getDateTime().ToLocalTime(); }
	}

    /// <summary>
    /// Returns utc now time.
    /// </summary>
    public static DateTime UtcNow
    {
        get { return getDateTime(); }
    }

    public static long DateTimeToUnixTimestamp(DateTime time)
    {
        // The cast truncates fractional seconds toward zero.
        return (long)(time.ToUniversalTime() - unixEpoch).TotalSeconds;
    }

    public static DateTime UnixTimestampToDateTime(long unixTimestamp)
    {
        return unixEpoch.AddSeconds(unixTimestamp);
    }

    /// <summary>
    /// Sets date and time to a fixed moment which will be used for every call to <tt>Now</tt>.
    /// </summary>
    /// <param name="timestamp">The moment to freeze at.</param>
    public static void Freeze(long timestamp)
    {
        // Set even when frozen, so that IsActive reports true.
        activated = DateTime.UtcNow;
        pinned = UnixTimestampToDateTime(timestamp);
        frozen = true;
    }

    /// <summary>
    /// Sets date and time to a position starting from a given moment.
    /// </summary>
    /// <param name="timestamp">The starting moment.</param>
    public static void Travel(long timestamp)
    {
        // Real time elapsed since this call is added to the pinned moment. For example,
        // Travel(1000) read 30 s later gives timestamp 1030.
        activated = DateTime.UtcNow;
        pinned = UnixTimestampToDateTime(timestamp);
        frozen = false;
    }

    /// <summary>
    /// Sets date and time back to reality.
    /// </summary>
    public static void Return()
    {
        // Clearing activated alone already restores real time. The other fields are reset so
        // IsFrozen reads false.
        activated = null;
        pinned = null;
        frozen = false;
    }

    static DateTime getDateTime()
    {
        // not active
        if(activated == null)
        {
            return DateTime.UtcNow;
        }

        // frozen
        if(frozen)
        {
            return (DateTime)pinned;
        }

        // traveling
        return ((DateTime)pinned).AddSeconds((DateTime.UtcNow - (System.DateTime)activated).TotalSeconds);
    }
}
