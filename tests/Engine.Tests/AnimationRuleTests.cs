using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// Animation's rules for taking a clip, blending into it and reporting the end of a one-off
    /// clip, on the SW50 hands at 60 frames a second, while the game sits at the main menu.
    /// </summary>
    public class AnimationRuleTests
    {
        [Fact]
        public void ANewClipWaitsForTheBlendAndTheSameClipIsNotRestarted()
        {
            Animation a = Hands();

            // The first clip starts at once, with no blend to wait for.
            Assert.True(a.PlayAnimation(Anim.sw50Idle, false));
            Assert.True(a.PlayAnimation(Anim.sw50Walk, false));
            Assert.Equal(Anim.sw50Walk, a.m_CurrentAnim);

            // A blend time of 0.5 runs out after 100 ms (0.005 a millisecond).
            Frames(a, 6);
            Assert.False(a.PlayAnimation(Anim.sw50Scope, false));
            Frames(a, 1);
            Assert.True(a.PlayAnimation(Anim.sw50Scope, false));

            Frames(a, 10);
            Assert.False(a.PlayAnimation(Anim.sw50Scope, false));
            Assert.True(a.PlayAnimation(Anim.sw50Scope, true));
            // Force also cuts into a running blend.
            Assert.True(a.PlayAnimation(Anim.sw50Idle, true));
            Assert.Equal(Anim.sw50Idle, a.m_CurrentAnim);
        }

        [Fact]
        public void AOneOffClipPlaysToItsEndReportsItAndFallsBackToTheLastLoop()
        {
            Animation a = Hands();
            List<Anim> ended = new List<Anim>();
            a.AnimationBlendOut += (sender, e) =>
            {
                ended.Add(e.CurrentAnimation);
                Assert.Equal(Animation.m_Anims[(int)e.CurrentAnimation].aType, e.CurrentAnimationType);
            };
            a.PlayAnimation(Anim.sw50Idle, false);
            Frames(a, 10);

            Assert.True(a.PlayAnimation(Anim.sw50Reload, false));
            // A looping clip cannot cut a one-off short.
            Frames(a, 20);
            Assert.False(a.PlayAnimation(Anim.sw50Walk, false));
            Assert.Equal(Anim.sw50Reload, a.m_CurrentAnim);

            // The 1.2 s reload reports its end on frame 75.
            Frames(a, 48);
            Assert.Empty(ended);
            Frames(a, 8);
            Assert.Equal(new[] { Anim.sw50Reload }, ended);
            Assert.Equal(Anim.sw50Idle, a.m_CurrentAnim);

            // A fire clip forces itself in, even over a one-off; the loop is still the one to
            // come back to.
            Frames(a, 20);
            Assert.True(a.PlayAnimation(Anim.sw50Reload, false));
            Frames(a, 20);
            Assert.True(a.PlayAnimation(Anim.sw50Fire, false));
            Frames(a, 30);
            Assert.Equal(Anim.sw50Fire, ended[ended.Count - 1]);
            Assert.Equal(Anim.sw50Idle, a.m_CurrentAnim);
        }

        [Fact]
        public void AClipStartedByTheEndHandlerReplacesTheFallBack()
        {
            Animation a = Hands();
            a.AnimationBlendOut += (sender, e) =>
            {
                e.StartedNewAnimation = true;
                a.PlayAnimation(Anim.sw50Walk, true);
            };
            a.PlayAnimation(Anim.sw50Idle, false);
            Frames(a, 10);
            a.PlayAnimation(Anim.sw50Pullout, false);
            Frames(a, 40);
            Assert.Equal(Anim.sw50Walk, a.m_CurrentAnim);
        }

        [Fact]
        public void ABlendThatRunsOutExactlyStillHandsOverToTheNewClip()
        {
            Animation a = Hands();
            a.PlayAnimation(Anim.sw50Idle, false);
            a.PlayAnimation(Anim.sw50Walk, false);
            // 25 ms takes 0.125 of the blend time: the 0.5 blend is used up to exactly zero.
            Frames(a, 6, 25);
            Assert.True(a.PlayAnimation(Anim.sw50Scope, false));
        }

        [Fact]
        public void ADumpedClipKeepsPlayingAfterItsBlendTime()
        {
            Animation a = Hands();
            a.PlayAnimation(Anim.sw50Reload, false);
            Frames(a, 10);
            a.DumpAnimationForNew(Anim.sw50Idle);
            Frames(a, 10);
            // The idle clip is still the one playing, so it is not started again.
            Assert.False(a.PlayAnimation(Anim.sw50Idle, false));
        }

        /// <summary>An animation of the SW50 hands, as Weapons.Set builds it.</summary>
        static Animation Hands()
        {
            RuleLevel.MainMenu();
            Animation a = new Animation();
            a.Initialize(EngineGame.m_Content.Load<Model>(@"models\character\fpshands_sw50\sw50"));
            return a;
        }

        static void Frames(Animation a, int count, int ms = 16)
        {
            TimeSpan step = TimeSpan.FromMilliseconds(ms);
            for (int i = 0; i < count; i++)
            {
                Matrix root = Matrix.Identity;
                a.Update(new GameTime(TimeSpan.Zero, step, TimeSpan.Zero, step), ref root, 0);
            }
        }
    }
}
