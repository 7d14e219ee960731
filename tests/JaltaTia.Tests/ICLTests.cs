using Xunit;

namespace JaltaTia.Tests
{
	public class ICLTests
	{
		[Fact]
		public void Placeholder() { }
	}
}
