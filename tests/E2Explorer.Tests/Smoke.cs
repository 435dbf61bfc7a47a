using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace E2Explorer.Tests
{
  public class Smoke
  {
    [Fact]
    public void NodeCreateInstanceOfNullIsGeneric()
    {
      Assert.Equal(typeof(E2Explorer.Node), E2Explorer.Node.CreateInstance(null, null).GetType());
    }
  }
}
