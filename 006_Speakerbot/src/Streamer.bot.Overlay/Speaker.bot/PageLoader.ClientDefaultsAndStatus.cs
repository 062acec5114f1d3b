public partial class PageLoader
{
    internal class ClientDefaults
    {
        private string _key;

        private string _value2;

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public string Value2
        {
            get
            {
                return _value2;
            }
            set
            {
                _value2 = value;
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
