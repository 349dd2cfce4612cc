using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// Where the high-score menu puts a finished game's score in the ten-row table. A menu of its
    /// own is updated (the game's is hidden at the main menu) and the table is put back after.
    /// </summary>
    public class HighScoreRuleTests
    {
        [Fact]
        public void ANewScoreGoesInAtTheFirstRowItTiesOrBeatsAndTheRowsBelowMoveDown()
        {
            Table(menu =>
            {
                Fill("0500", "0300", "0300", "0100", "0090", "0080", "0070", "0060", "0050", "0040");
                Insert(menu, 300);
                Assert.Equal(new[] { "0500", "0300", "0300", "0300", "0100", "0090", "0080", "0070", "0060", "0050" }, EngineGame.highScoreNum);
                Assert.Equal(new[] { "T0", "AAA", "T1", "T2", "T3", "T4", "T5", "T6", "T7", "T8" }, EngineGame.highScoreTag);
                Assert.Equal(0, HighScoreMenu.newHighScore);

                // Scores are padded to four digits and longer ones are kept whole.
                Fill("0500", "0300", "0100", "0000", "0000", "0000", "0000", "0000", "0000", "0000");
                Insert(menu, 75);
                Assert.Equal("0075", EngineGame.highScoreNum[3]);
                Insert(menu, 12345);
                Assert.Equal("12345", EngineGame.highScoreNum[0]);
                Assert.Equal("0500", EngineGame.highScoreNum[1]);
            });
        }

        [Fact]
        public void AScoreBelowEveryRowOrZeroLeavesTheTable()
        {
            Table(menu =>
            {
                string[] rows = { "0900", "0800", "0700", "0600", "0500", "0400", "0300", "0200", "0150", "0120" };
                Fill(rows);
                Insert(menu, 119);
                Assert.Equal(rows, EngineGame.highScoreNum);
                Assert.Equal(0, HighScoreMenu.newHighScore);

                // No score, no row, even in an empty table.
                Fill("0000", "0000", "0000", "0000", "0000", "0000", "0000", "0000", "0000", "0000");
                Insert(menu, 0);
                Assert.Equal("T0", EngineGame.highScoreTag[0]);
            });
        }

        static void Table(Action<HighScoreMenu> body)
        {
            RuleLevel.MainMenu();
            string[] num = (string[])EngineGame.highScoreNum.Clone();
            string[] tag = (string[])EngineGame.highScoreTag.Clone();
            int pending = HighScoreMenu.newHighScore;
            try
            {
                body(new HighScoreMenu(EngineGame.GetGame(), "High Scores"));
            }
            finally
            {
                num.CopyTo(EngineGame.highScoreNum, 0);
                tag.CopyTo(EngineGame.highScoreTag, 0);
                HighScoreMenu.newHighScore = pending;
            }
        }

        /// <summary>Sets the ten score rows, with tags T0..T9.</summary>
        static void Fill(params string[] rows)
        {
            for (int i = 0; i < 10; i++)
            {
                EngineGame.highScoreNum[i] = rows[i];
                EngineGame.highScoreTag[i] = "T" + i;
            }
        }

        /// <summary>A game ends with this score and the menu comes up for one frame.</summary>
        static void Insert(HighScoreMenu menu, int score)
        {
            HighScoreMenu.newHighScore = score;
            menu.MakeActive();
            TimeSpan frame = TimeSpan.FromMilliseconds(16);
            menu.Update(new GameTime(TimeSpan.Zero, frame, TimeSpan.Zero, frame));
        }
    }
}
