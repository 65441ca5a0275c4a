/// <summary>
/// Target platforms, numbered implicitly from zero: AMAZON is 0 and WP8 is 6.
/// </summary>
public enum PlatformEnum
{
	AMAZON               ,
	ANDROID              ,
	IOS                  ,
	PC                   ,
	WEB                  ,
	WIN8                 ,
	WP8                  
}
