/*
 * Canvas kinds for points earned, items earned or retention points.
 */
namespace Assets.Scripts
{
    public enum ShowCanvasEnum
    {
        PointsEarned,
        ItemsEarned,
        RetentionPoints
    }
}
