namespace TelveRia.Extension
{
    /// <summary>
    /// 录音框与课堂标记的尺寸：与其 XAML 中的固定尺寸同一单位，按 DP 计算
    /// </summary>
    public class HSDP : DP
    {
    }
}
