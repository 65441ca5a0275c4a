// Stand-in for the Facebook SDK (7.x+): its namespace, imported by the game but not used.
namespace Facebook.Unity
{
}
