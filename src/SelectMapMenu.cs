/*
 * Level-selection menu with five level entries taken from EngineGame.unlocksInFile in the order
 * set by indexMap, followed by Back. Each label is the text before the first underscore; an entry
 * is greyed when its string contains "false", and in trial mode every entry except the first is
 * greyed. Choosing "Editor" opens match options. Any other choice sets up a local session for the
 * selecting player, resets their lives and score, records the label as the start wave, and loads
 * level "Base".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Engine
{
    class SelectMapMenu : Menu
    {
        private static bool firstUpdate = false;
        /// <summary>
        /// Maps menu position to unlocks index: position 0 shows unlocksInFile[2], and position 4
        /// shows unlocksInFile[0].
        /// </summary>
        private static int[] indexMap = { 2, 3, 4, 1, 0 };
        private static bool isInitialized = false;
        private string text;
        
        private float selectionFade;

        private NetworkSession networkSession;

        private List<MenuEntry> subMenuEntries = new List<MenuEntry>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SelectMapMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        
        public override void MakeActive()
        {
            base.MakeActive();
            firstUpdate = true;

            if (!isInitialized)
            {
                MenuEntries.Clear();
                MenuEntry[] tmpMenuEntry = new MenuEntry[5];
                for (int i = 0; i < 5; ++i)
                {
                    // Each unlocks string must contain '_'; otherwise IndexOf returns -1 and
                    // Substring throws.
                    int idx = EngineGame.unlocksInFile[indexMap[i]].IndexOf('_');
                    tmpMenuEntry[i] = new MenuEntry(EngineGame.unlocksInFile[indexMap[i]].Substring(0, idx));
                    tmpMenuEntry[i].Selected += PlayerSelectLevelSelected;
                    // Matches "false" anywhere in the string, including the label part.
                    if (EngineGame.unlocksInFile[indexMap[i]].Contains("false"))
                    {
                        tmpMenuEntry[i].IsGrayedOut = true;
                    }
                    if (Guide.IsTrialMode && i > 0)
                    {
                        tmpMenuEntry[i].IsGrayedOut = true;
                    }
                    this.MenuEntries.Add(tmpMenuEntry[i]);
                }
                // Create our menu entries.
                MenuEntry backMenuEntry = new MenuEntry(Resources.Back);

                // Hook up menu event handlers.
                backMenuEntry.Selected += OnCancel;
                // Add entries to the menu.
                MenuEntries.Add(backMenuEntry);

            }
        }

        void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.MainMenu);
        }
             
        void PlayerSelectLevelSelected(object sender, PlayerIndexEventArgs e)
        {
            // Reads the label through SelectedEntry rather than the sender.
            GameplayScreen.LevelName = MenuEntries[SelectedEntry].Text;
            if (GameplayScreen.LevelName == "Editor")
            {
                MenuMgr.MenuMoveTo(Menus.MatchOptions);
            }
            else
            {
                EngineGame.NetSession.SessionType = NetworkSessionType.Local;
                // Overwrites the chosen label, which is kept instead as startWaveName below.
                GameplayScreen.LevelName = "Base";
                // The selecting controller's PlayerIndex indexes m_Players, so only that player is
                // marked connected, local and ready.
                EngineGame.m_Players[(int)e.PlayerIndex].m_IsConnected = true;
                EngineGame.m_Players[(int)e.PlayerIndex].m_IsLocal = true;
                EngineGame.m_Players[(int)e.PlayerIndex].m_IsReady = true;
				EngineGame.m_Players[(int)e.PlayerIndex].numOfLives = 3;
				EngineGame.m_Players[(int)e.PlayerIndex].score = 0;
				player.newLifePoints = 0;

                LevelObject.startWaveName = MenuEntries[SelectedEntry].Text;
				
                MenuMgr.MenuMoveTo(Menus.Loading);
            }
        }
    }
}
