public partial class PageLoader
{
    internal class ClientDefaults
    {
        private string _clientId;

        private string _clientSecret;

        public string ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
            }
        }

        public string ClientSecret
        {
            get
            {
                return _clientSecret;
            }
            set
            {
                _clientSecret = value;
            }
        }
    }

    public class SpeakerStatus
    {
        private bool _isActive;

        private int _priority;

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
            }
        }

        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
            }
        }
    }
}
