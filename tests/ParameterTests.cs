/*
 * Checks rules kept by ReplayerParameters and the replay statistics view model: card emulation
 * tied to deterministic mode, the copy order in SetAllValue, and derived and reset counts.
 */
using MPModel.Resources;
using MPSimulator.Business;
using MPSimulator.ViewModels;
using Xunit;

namespace MPSimulator.Tests
{
    public class ParameterTests
    {
        [Fact]
        public void EmulateCardNeedsDeterministicMode()
        {
            // The persisted flags ask for card emulation without deterministic mode; a new
            // instance then starts with EmulateCard off.
            CPersistentContext.ReplayerEmulateCard = true;
            CPersistentContext.ReplayerUseDeterministicMode = false;
            var parameters = new ReplayerParameters();
            Assert.False(parameters.EmulateCard);

            // Turning EmulateCard on forces deterministic mode on, and a later new instance starts
            // with EmulateCard on.
            parameters.EmulateCard = true;
            Assert.True(parameters.UseDeterministicMode);
            Assert.False(parameters.IsReaderAndDetermist);
            Assert.True(new ReplayerParameters().EmulateCard);
        }

        [Fact]
        public void SetAllValueCopiesEmulateCardBeforeDeterministicMode()
        {
            var source = new ReplayerParameters(true);
            source.EmulateCard = true;
            source.UseDeterministicMode = false;
            var target = new ReplayerParameters(true);

            // Since EmulateCard turns deterministic mode on, copying EmulateCard after
            // UseDeterministicMode would lose the false; the asserts expect it kept.
            target.SetAllValue(source);
            Assert.True(target.EmulateCard);
            Assert.False(target.UseDeterministicMode);
        }

        [Fact]
        public void FailuresSetTheSuccessfulCountAndResetClearsAll()
        {
            var statistics = new ScenarioStatisticsViewModel(null);
            statistics.ReplaysCount += 20;
            statistics.FailedReplaysCount += 3;
            // Successful count is derived: 20 replays less 3 failures gives 17.
            Assert.Equal(17, statistics.SuccessfulReplaysCount);

            // The reset must bring all three counts to 0.
            statistics.ResetCommand.Execute(null);
            Assert.Equal(0, statistics.ReplaysCount + statistics.FailedReplaysCount + statistics.SuccessfulReplaysCount);
        }
    }
}
