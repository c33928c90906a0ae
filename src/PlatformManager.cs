/// <summary>
/// SetupForPlatform has an empty body, so calling it does nothing.
/// </summary>
public class PlatformManager
{
	public static void SetupForPlatform()
	{
	
	}
}
