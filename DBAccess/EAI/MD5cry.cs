namespace DBAccess.EAI
{
    /// <summary>
    /// MD5 摘要（同 ClsEncryption）
    /// </summary>
    public class MD5cry : ClsEncryption
    {
    }
}
