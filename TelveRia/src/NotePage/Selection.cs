namespace TelveRia.NotePage
{
    /// <summary>
    /// 笔记页当前的工具：书写或擦除
    /// </summary>
    public enum Selection
    {
        Pen,
        Erase
    }
}
