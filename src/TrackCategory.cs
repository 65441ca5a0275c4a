/*
 * Flags holding powers of two, so categories combine by OR; for example, Start|Random gives 3.
 */
using System;

[Flags]
public enum TrackCategory
{
	Start                = 1,
	Random               = 2,
	RandomBridge         = 4,
	ManuallyAdded        = 512
}
