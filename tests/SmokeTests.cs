using UnityEngine;
using Xunit;

public class SmokeTests
{
	[Fact]
	public void gameStarts()
	{
		GameController g = Play.dropped();
		Assert.Equal(4, g.chunks.Count);
		Assert.DoesNotContain(Engine.log, l => l.StartsWith("[error]"));
	}
}
