// Stand-in for the unbiased clock plugin: the local time, moved by StandInOffset, which the host
// and tests set to let time pass faster than it does here.
using System;

public class UnbiasedTime
{
    private static UnbiasedTime s_Instance;

    private UnbiasedTime()
    {
    }

    public static UnbiasedTime Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new UnbiasedTime();
            }
            return s_Instance;
        }
    }

    // How far the clock runs ahead of the local time.
    public TimeSpan StandInOffset { get; set; }

    public static void Reset()
    {
        Instance.StandInOffset = TimeSpan.Zero;
    }

    public DateTime Now()
    {
        return DateTime.Now + StandInOffset;
    }
}
