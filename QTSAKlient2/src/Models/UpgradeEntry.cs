namespace QTSAKlient2.Models
{
    /// <summary>
    /// One item of the release notes in Versions.xml
    /// </summary>
    public class UpgradeEntry
    {
        public UpgradeEntry(string type, string text)
        {
            Type = type;
            Text = text;
        }

        public string Type { get; set; }

        public string Text { get; set; }
    }
}
