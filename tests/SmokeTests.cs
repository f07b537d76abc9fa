using Xunit;

public class SmokeTests : GameTest
{
	[Fact]
	public void RoundCanBeWon()
	{
		PlayFirstStage();
		ClearBoard();
		Do("wait 15");
		Assert.Contains("[nextButton]", Show());
	}
}
