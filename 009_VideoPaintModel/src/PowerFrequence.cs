/*
 * Power-frequency sync settings: off, 50 Hz or 60 Hz; OFF is the default value.
 */
namespace VideoPaint.Model
{
    /// <summary>
    /// 申明电源同步关系
    /// </summary>
    public enum PowerFrequence
    {
        OFF,
        _50HZ,
        _60HZ
    }
}
