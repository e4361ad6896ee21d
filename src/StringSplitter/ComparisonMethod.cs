namespace CyraVo.StringSplitter
{
    /// <summary>
    /// Specifies comparison method for string comparison
    /// </summary>
    public enum ComparisonMethod
    {
        /// <summary>
        /// Uses Microsoft.VisualBasic.CompareMethod.Binary as comparison method.
        /// </summary>
        Binary,
        /// <summary>
        /// Uses Microsoft.VisualBasic.CompareMethod.Text as comparison method. Use with caution.
        /// </summary>
        Text
    }
}
