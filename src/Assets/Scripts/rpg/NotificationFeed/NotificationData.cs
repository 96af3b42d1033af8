/// <summary>
/// Holds the text of one notification and the icon kind shown with it; iconType stays Default when
/// a constructor does not set it.
/// </summary>
public class NotificationData
{
    public string text;    
    public IconType iconType;

    public NotificationData() { }

    public NotificationData(string _text)
    {
        text = _text;        
    }

    public NotificationData(string _text, IconType _iconType)
    {
        text = _text;
        iconType = _iconType;
    }

    public enum IconType
    {
        Default,
        Task
    }
}
