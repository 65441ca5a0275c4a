/*
 * Walker modes; Random is set explicitly to 0, which makes it the default.
 */
using System;

public enum eWalker
{
    Random = 0,
    Walk,
    Roll
}
