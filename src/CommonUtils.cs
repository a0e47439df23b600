public class CommonUtils
{
	// "h:mm:ss", e.g. 3725 seconds gives "1:02:05"; a fraction of a second counts as a whole one.
	public static string formatTime(double seconds)
	{
		long total = (long)System.Math.Ceiling(seconds);
		return string.Format("{0}:{1:00}:{2:00}", total / 3600, (total / 60) % 60, total % 60);
	}
}
