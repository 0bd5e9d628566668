/*
 * CamData.Load returns a new CamData with no state on each call. CamFeedback and AppProperties
 * have no members, and PointD is a mutable pair of doubles.
 */
namespace SpeedCam.Utility
{
    public class CamData
    {
        public static CamData Load()
        {
            return new CamData();
        }
    }

    public class CamFeedback
    {
    }

    public static class AppProperties
    {
    }

    public class PointD
    {
        public double X;
        public double Y;

        public PointD()
        {
        }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
