using Xunit;
namespace Tests
{
    public class Smoke
    {
        [Fact]
        public void Starts()
        {
            using var play = new Play();
            string shown = play.Run("wait 2");
            Assert.Contains("Intro", shown);
        }
    }
}
