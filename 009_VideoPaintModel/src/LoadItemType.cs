/*
 * Lists what can be loaded; None comes last, so the default value is Video.
 */
namespace VideoPaint.Model
{
    /// <summary>
    /// 加载的目标类型
    /// </summary>
    public enum LoadItemType
    {
        Video,
        Image,

        None
    }
}
