/// <summary>
/// Text shared by the engines: the SSML root that wraps a request.
/// </summary>
public class Common
{
    public const string Header = "<speak>";

    public const string Footer = "</speak>";
}
