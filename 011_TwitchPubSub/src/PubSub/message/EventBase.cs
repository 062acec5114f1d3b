public class EventBase
{ }
