// A plain stand-in for Unity's assertions (not Unity itself): the game names the namespace and
// calls none of its assertions.
namespace UnityEngine.Assertions
{
  public static class Assert { }
}
