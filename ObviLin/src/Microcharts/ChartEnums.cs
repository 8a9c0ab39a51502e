/*
 * Two enums pick how a chart joins its points and how it draws each point.
 */
namespace Microcharts
{
    public enum LineMode
    {
        None,
        Spline,
        Straight,
    }

    public enum PointMode
    {
        None,
        Circle,
        Square,
    }
}
