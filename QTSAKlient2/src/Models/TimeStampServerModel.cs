using QTSAKlient2.ViewModels;

namespace QTSAKlient2.Models
{
    /// <summary>
    /// Time stamp server
    /// </summary>
    public class TimeStampServerModel : BaseViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="url"></param>
        public TimeStampServerModel(string name, string url)
        {
            // Name and Url come from one line of the .ini server list, whitespace kept. Setting
            // them raises no change notification.
            Name = name;
            Url = url;
        }
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Url
        /// </summary>
        public string Url { get; set; }
    }
}
