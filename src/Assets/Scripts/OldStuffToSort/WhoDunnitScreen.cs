/// <summary>
/// Adds nothing to LibraryMapScreen, so it behaves exactly as its base class.
/// </summary>
public class WhoDunnitScreen : LibraryMapScreen
{
}
