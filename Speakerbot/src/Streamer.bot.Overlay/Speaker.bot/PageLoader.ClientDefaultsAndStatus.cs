public partial class PageLoader
{
    /// <summary>
    /// Holds a client id and secret as plain mutable strings; both start null, and the setters
    /// store any value, null or empty included, unchecked.
    /// </summary>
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

    /// <summary>
    /// Pairs a reconnect flag with a seconds count; nothing links them, so ReconnectSeconds keeps
    /// its value even while WillReconnect is false.
    /// </summary>
    public class SpeakerStatus
    {
        private bool _willReconnect;

        private int _reconnectSeconds;

        public bool WillReconnect
        {
            get
            {
                return _willReconnect;
            }
            set
            {
                _willReconnect = value;
            }
        }

        /// <summary>
        /// Any int is stored as given, including zero or negative.
        /// </summary>
        public int ReconnectSeconds
        {
            get
            {
                return _reconnectSeconds;
            }
            set
            {
                _reconnectSeconds = value;
            }
        }
    }
}
