namespace QTSAKlient2.Communication
{
    /// <summary>
    /// Time stamp server with the login data used to reach it
    /// </summary>
    public class TimeStampServer
    {
        public TimeStampServer(string url, string user, string password)
        {
            Url = url;
            User = user;
            Password = password;
        }

        public string Url { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
    }
}
