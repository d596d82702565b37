namespace CoreClassLibrary
{
    /// <summary>
    /// 字串功能擴充
    /// </summary>
    public class StringToolBox
    {
    }
}
